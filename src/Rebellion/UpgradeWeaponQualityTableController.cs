/*
 * Runs a one-time paid offer that adds a random slot to the hero's current weapon. A pickup stores
 * the hero and checks the weapon's slot count and the hero's gold. If the offer was already used,
 * a refusal dialog appears; otherwise a confirmation popup opens with the game paused. Confirming
 * resumes time, raises WeaponDropped, then refills an underfilled gun, adds the slot, charges the
 * price and marks the table used. Cancelling resumes time and forgets the hero.
 */
using Rebellion.Item;
using System;

using UnityEngine;

namespace Rebellion
{
    public class UpgradeWeaponQualityTableController : MonoBehaviour
    {
        private Pickable _pickable;
        private UnitController _curUnitController;
        /// <summary>
        /// Set once an upgrade is applied and never reset here, so later pickups that pass
        /// validation only get the refusal dialog.
        /// </summary>
        private bool _active_use = false;
        private static string[] _dialogList = { "我已经无法帮你了" };
        private int _dialogIndex = 0;
        private int price;
        private Rebellion.Item.WeaponItem _wp;

        public event Action WeaponDropped;

        private void Awake()
        {
            _pickable = GetComponent<Pickable>();
            _pickable.OutlineEvent += EnableOutLine;
            _pickable.PickedUpEvent += OnPickUp;
            _pickable.ExitRangeEvent += HandleTriggerOut;
            _active_use = false;
            _dialogIndex = 0;
        }

        private void OnEnable()
        {
         
        }

        public void PopDialog(string str, Vector2 pos)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(str, pos, 0.5f);
        }

        /// <summary>
        /// WeaponDropped fires before DropItem applies the upgrade. The hero reference is cleared
        /// only afterwards, because DropItem reads it.
        /// </summary>
        void ExitGameEvent()
        {
            WeaponDropped?.Invoke();
            DropItem();
            if (_curUnitController != null)
            {
                _curUnitController = null;
            }
        }
        /// <summary>
        /// Caches the slot-0 weapon in _wp. Rejects the offer when its slot count reaches
        /// GameConfig.ConfigInt09, or when gold is below the white-quality price for the current
        /// chapter and region. That price also fills the confirmation text. Each failure pops a
        /// localized tip two units above the table.
        /// </summary>
        bool CheckValid()
        {
            var heroWeapon=_curUnitController.GetComponent<HeroWeaponCmp>();
            WeaponItem currentWeapon=heroWeapon.GetWeapon(0);
            heroWeapon.GetBackpackWeapon(0);
            _wp=currentWeapon;

            // 1. 武器插槽数量达到上限 2. 金币不足
            if (currentWeapon.SlotCount >= GameConfig.ConfigInt09)
            {
                PopDialog(LocalizationManager.Translate("change_gun_open_slot_tip1"), transform.position+Vector3.up*2);
                _wp=null;
                _curUnitController = null;
                return false;
            }

            var goldCmp = _curUnitController.GetComponent<HeroWeaponCmp>().GetComponent<GoldCmp>();
            var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            price = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, 2);
            if (goldCmp.CurrentGold() < price) {
                string str = string.Format(LocalizationManager.Translate("change_gun_open_slot_tip3"), price);
                PopDialog(str, transform.position + Vector3.up*2);
                _curUnitController = null;
                return false;
            }

            

            return true;
        }
        /// <summary>
        /// Rechecks _wp and the slot cap. A gun holding less than MaxAmmo gets AddAmmo(MaxAmmo).
        /// Damage is then recalculated on the weapon's owner, and the price is recomputed from the
        /// same inputs as in CheckValid before it is consumed.
        /// </summary>
        void DropItem()
        {
            if (_wp == null)
                return;
            if (_wp.SlotCount >= GameConfig.ConfigInt09)
                return;
            var heroWeapon = _curUnitController.GetComponent<HeroWeaponCmp>();
            if(_wp is GunItem gunWeapon&& gunWeapon.Ammo < gunWeapon.MaxAmmo)
            {
                var currentMag = gunWeapon.MaxAmmo;
                gunWeapon.AddAmmo(currentMag);
            }
            _wp.AddRandomSlot();
            _wp.Owner.GetPropertyHandler().UpdateProperty(StatType.Damage);
            var goldCmp = _curUnitController.GetComponent<HeroWeaponCmp>().GetComponent<GoldCmp>();
            var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            price = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, 2);
            goldCmp.ConsumeGold(price);
            heroWeapon.RaiseOnChangeWeaponEvent(_wp);
            _active_use = true;
        }
        /// <summary>
        /// Pops a short dialog above the table, then deactivates the table's object.
        /// </summary>
        public void Disappear()
        {
            PopDialog("再见", transform.position + Vector3.up * 2);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Validation runs before the used check, so a used table still shows the slot or gold tip
        /// first when those checks fail.
        /// </summary>
        public void OnPickUp(UnitController uc)
        {
            _curUnitController = uc;
            if (!CheckValid())
            {

                _curUnitController = null;
                return;
            }


                if (_active_use)
                {
                    PopDialog(LocalizationManager.Translate("cannot_help_tip"), transform.position+Vector3.up*2);
                    _dialogIndex %= _dialogList.Length;
                    return;
                }
            PlayerChoose();


        }
        public void PlayerChoose()
        {
            // Pauses the game while the popup is open. Both button handlers set timeScale back to
            // 1.
            Time.timeScale = 0;
            var p= Popup.Create( string.Format(LocalizationManager.Translate("change_gun_open_slot_tip2"), price), null, 0);
            p.AddAction(LocalizationManager.Translate("button_ok"), OkChoiceClicked);
            p.AddAction(LocalizationManager.Translate("button_cancel"), CancelChoiceClicked);
        }


        private void HandleTriggerOut(UnitController uc)
        {
           
        }

        void OkChoiceClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Time.timeScale = 1;
            ExitGameEvent();


        }
        /// <summary>
        /// Cancelling charges nothing and leaves _active_use unchanged, so the offer can be made
        /// again.
        /// </summary>
        void CancelChoiceClicked()
        {
            Time.timeScale = 1;
            _curUnitController = null;
        }

        public void EnableOutLine(bool value)
        {
        }
    }


}
