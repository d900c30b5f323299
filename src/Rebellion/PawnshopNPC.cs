/*
 * Offers a one-time trade when the hero interacts with the NPC's Pickable: a popup lets the hero
 * give up a backpack weapon or an equipped ornament for gold. A completed trade sets _isUsed,
 * after which interacting only shows a dialog line above the NPC. The option text embeds the three
 * serialized gold amounts.
 */
using System;
using UnityEngine;
using Rebellion.Item;
using Random = UnityEngine.Random;

namespace Rebellion
{
    public class PawnshopNPC : MonoBehaviour
    {
        /// <summary>
        /// Gold for a weapon, an ornament and a part respectively, shown in the popup text.
        /// </summary>
        [SerializeField] private int _value1 = 50;
        [SerializeField] private int _value2 = 30;
        [SerializeField] private int _value3 = 20;
        Pickable _pickable;
        bool _isUsed;
        private void Awake()
        {
            // Requires a Pickable child; the handler is subscribed once, here.
            _pickable = GetComponentInChildren<Pickable>();
            _pickable.PickedUpEvent += AfterPickupHandler;
        }
        
        private void AfterPickupHandler(UnitController unitCtrl)
        {
            if (_isUsed)
            {
                GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                dialogBox.PopDialogAutoHide("神说欲望乃原罪。撒旦说欲望乃原动力。", this.transform.position + new Vector3(0,1.36f), 0.85f);
                return;
            }
            HeroCmp heroCmp = unitCtrl.GetComponent<HeroCmp>();
            HeroWeaponCmp weaponCmp = unitCtrl.GetComponent<HeroWeaponCmp>();
            Popup popup = Popup.Create($"1.移除1把武器获得{_value1}金币。\n2.移除1个装饰品获得{_value2}金币。\n3. 移除一个零件获得{_value3}金币", null, 0);
            var goldCmp = unitCtrl.GetComponent<GoldCmp>();
            popup.AddAction("移除1把武器", () =>
            {
                // With no backpack weapon, the trade is refused with a dialog and _isUsed stays
                // false, so the hero can choose again.
                if (weaponCmp.BackpackWeapons.Count == 0)
                {
                    GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                    dialogBox.PopDialogAutoHide("恶魔不要你的性命，只要等价交换。", this.transform.position + new Vector3(0,1.36f), 0.85f);
                    return;
                }
                    // Removes the backpack weapon at index 0 and pays _value1.
                    weaponCmp.RemoveBackpackWeapon(0);
                    goldCmp.GetGold(_value1);
                    _isUsed = true;
            });
            popup.AddAction("移除1个装饰品",()=>{
                
                if (!weaponCmp.HasEquipOrnament())
                {
                    GameDialogBoxUI dialogBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                    dialogBox.PopDialogAutoHide("保存尔等生命，世界将永存。", this.transform.position + new Vector3(0,1.36f), 0.85f);
                    return;
                }
                GameDialogBoxUI dialogBox2 = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                dialogBox2.PopDialogAutoHide("尔等挑战死亡的，这个世界，都归于尔等！", this.transform.position + new Vector3(0,1.36f), 0.85f);
                // Destroys the ornament in the first filled slot reported by
                // GetFirstNotEmptyOrnamentSlot(false) and pays _value2.
                int i = weaponCmp.GetFirstNotEmptyOrnamentSlot(false);
                weaponCmp.DestoryOrnament(i);
                goldCmp.GetGold(_value2);
                _isUsed = true;
            });
            popup.AddAction("移除1个零件",()=>{
                var equipment = weaponCmp.GetWeapon(0);
            });
        }
        
        
        
    }
}
