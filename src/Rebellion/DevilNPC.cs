/*
 * Runs a one-time trade with a devil NPC, paying with maximum armor instead of gold. Awake hooks
 * the child Pickable, and Init must supply at least two random-item ids before the trade is
 * accepted. On pickup, the unit's MaxArmor is checked against _price. If it is high enough, a
 * one-entry check box is shown, and its callback does the rest: it lowers the unit's MaxArmor,
 * subscribes OnUnitAdd so heroes spawned later get the same cut, drops two shining items at the
 * first two _places, and sets _killed to block further trades.
 */
using UnityEngine;
using KVLib;
using Rebellion.Item;
using Rebellion.Abilities;
using Rebellion.DropItem;

namespace Rebellion
{
    public class DevilNPC : MonoBehaviour
    {

        /// <summary>
        /// Armor cost of the trade, sent as a negative MaxArmor bonus, for example "-2".
        /// </summary>
        [SerializeField]
        private int _price = 2;
        /// <summary>
        /// Drop points for the two rewards. Entries 0 and 1 are read, and each is deactivated once
        /// its item appears.
        /// </summary>
        [SerializeField]
        private Transform[] _places;

        Pickable _pickable;

        /// <summary>
        /// Set only inside the check box callback, so closing the box without confirming leaves the
        /// trade open.
        /// </summary>
        bool _killed;

        /// <summary>
        /// Config ids passed to GetRandomItemAbilityData. Only indexes 0 and 1 are used.
        /// </summary>
        int [] _randomItems;

        void Awake()
        {
            _pickable = GetComponentInChildren<Pickable>();
            // Uses GetComponentInChildren, so the Pickable may sit on a child object.
            _pickable.PickedUpEvent += this.OnPickUp;
        }

        public void Init(int [] randomItems)
        {
            _randomItems = randomItems;
        }

        void OnPickUp(UnitController uc)
        {
            ArmorCmp armorCmp = uc.GetComponent<ArmorCmp>();
            UnitModifierCmp modifierCmp = uc.GetComponent<UnitModifierCmp>();
            int maxArmor = armorCmp.Armor.MaxArmor;
            // Refuses when the trade is already done or Armor.MaxArmor is below the price. With
            // the default price 2 and a value of 1, no check box is offered.
            if (_killed || maxArmor < _price)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("神说欲望乃原罪。撒旦说欲望乃原动力。", this.transform.position + new Vector3(0f, 1.36f), 0.85f);
                return;
            }

            // The modifier and the spawn subscription happen only when the entry's callback runs,
            // not when the box opens.
            var items = new CheckBox.CheckBoxEntry() 
            { 
                Text = string.Format("{0}点护甲上限，即能换来魔鬼的慷慨", this._price), 
                Enabled = true, 
                Callback = (CheckBoxItem item)=>
                {
                    Ability2 ma = new Ability2(uc.Data, uc.Data, "decrease_maxarmor");
                    ma.SetProperty(StatType.MaxArmor, AbilityOperation.Bonus, "-" + this._price.ToString());
                    modifierCmp.AddModifier(ma);
                    
                    // Keeps the armor penalty on heroes spawned after the trade, through
                    // OnUnitAdd.
                    UnitSpawnMgr.Instance.HeroSpawned += this.OnUnitAdd;

                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("神说欲望乃原罪。撒旦说欲望乃原动力。", this.transform.position + new Vector3(0f, 1.36f), 0.85f);

                    {
                        RandomItemAbilityData id = ConfigManager.Instance.GetRandomItemAbilityData(_randomItems[0]);
                        MapSystem.Instance2.DropItemManager.SpawnShiningPickup(_places[0].position, new ItemBase(id, 1, ItemQuality.white), true).Show(9053);
                        this._places[0].gameObject.SetActive(false);
                    }

                    // 第二个必出项。
                    {
                        RandomItemAbilityData id = ConfigManager.Instance.GetRandomItemAbilityData(_randomItems[1]);
                        ShiningItemPickupCmp cmp = MapSystem.Instance2.DropItemManager.SpawnShiningPickup(_places[1].position, new ItemBase(id, 1, ItemQuality.white), true);
                        // Hidden at spawn and shown 0.5 s later, so the two rewards appear one
                        // after the other.
                        cmp.gameObject.SetActive(false);
                        StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(0.5f, ()=>
                        {
                            // Unity's bool check on the component skips Show when the pickup was
                            // destroyed during the wait.
                            if (cmp)
                            {
                                cmp.Show(9053);
                            }
                            this._places[1].gameObject.SetActive(false);
                        }));
                    }

                    _killed = true;
                }
            };
            CheckBox.Create(new CheckBox.CheckBoxEntry[] { items });
        }

        /// <summary>
        /// Builds the same "decrease_maxarmor" modifier as the trade callback, with the current
        /// _price, for each hero the spawn manager reports.
        /// </summary>
        private void OnUnitAdd(Unit2 unit)
        {
            Ability2 ma = new Ability2(unit, unit, "decrease_maxarmor");
            ma.SetProperty(StatType.MaxArmor, AbilityOperation.Bonus, "-" + this._price.ToString());
            unit.GetSceneComponent<UnitModifierCmp>().AddModifier(ma);
        }
    }
}
