/*
 * Runs a weapon-swap station whose pickable children sit under an "abRoot" transform. While
 * enabled, it hooks the outline, pickup and exit events of each gathered child Pickable, plus the
 * hero-spawn event. It also asks the hero's HeroWeaponCmp to create a random level-1 weapon that
 * differs from the weapons the hero already holds. A pickup checks that the hero carries a
 * backpack weapon, reads a gold price and opens a popup that pauses time; confirming resumes time,
 * raises Finished and sets _playerHaveAAndB, after which every further pickup only shows a tip.
 * _trigger carries the picking unit from OnPickUp through the popup callbacks.
 */
using Rebellion.Item;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class SumRepleceAbilityController : MonoBehaviour
    {
        /// <summary>
        /// Unit that started the current pickup; the condition check and DropWeaponSet both read
        /// it, so it must be non-null when they run.
        /// </summary>
        UnitController _trigger = null;
        /// <summary>
        /// Once true, OnPickUp shows a tip and returns before anything else; only DropWeaponSet
        /// sets it.
        /// </summary>
        bool _playerHaveAAndB = false;
        /// <summary>
        /// Gold price shown in the confirm popup; ToolsToCheckWeaponCondition fills it before
        /// PlayerChoose formats it.
        /// </summary>
        int _needGold = 0;

        /// <summary>
        /// Set to null in OnDisable; while it is null, a hero spawn creates a fresh weapon through
        /// ResetTrigger.
        /// </summary>
        string[] _weaponAbilityArr = null;

        SpriteRenderer[] _bakRenderArray = null;
        /// <summary>
        /// Holds one entry per sprite renderer found under abRoot, so both arrays share indices.
        /// </summary>
        bool[] _keepEnableArr = null;
        Pickable[] _pickableArray = null;

        Transform weaponRoot = null;

        RepleceWeapon2UI _repleceWeaponUI = null;
        RepleceWeapon2AbilityUI _repleceAbilityUI = null;

        public event Action Finished;

        /// <summary>
        /// abRoot must be findable under this transform, because a null from Transform.Find would
        /// make the following calls throw. GetComponentsInChildren without arguments gathers only
        /// components on active objects, so children inactive at Awake get no Pickable hooks.
        /// </summary>
        void Awake()
        {

            weaponRoot = transform.Find("abRoot");

            _bakRenderArray = transform.Find("abRoot").gameObject
                .GetComponentsInChildren<SpriteRenderer>();

            _keepEnableArr = new bool[_bakRenderArray.Length];

            _pickableArray = transform.Find("abRoot").gameObject
                .GetComponentsInChildren<Pickable>();
        }

        void TogglePickable(bool val)
        {
            // Adds or removes the same three handlers on each gathered Pickable, keeping OnEnable
            // and OnDisable symmetric so no handler is added twice per enable cycle.
            for (int i = 0; i < _pickableArray.Length; i++)
            {
                Pickable p = _pickableArray[i];
                if (val)
                {
                    p.OutlineEvent += EnableOutLine;
                    p.PickedUpEvent += OnPickUp;
                    p.ExitRangeEvent += OnPlayerExit;
                }
                else
                {
                    p.OutlineEvent -= EnableOutLine;
                    p.PickedUpEvent -= OnPickUp;
                    p.ExitRangeEvent -= OnPlayerExit;
                }
                
            }
        }

        private void OnEnable()
        {
            // Subscribing before ResetTrigger(null) lets a hero spawned later still get a weapon;
            // the null argument makes ResetTrigger fall back to the current hero entity and return
            // null if none exists yet.
            UnitSpawnMgr.Instance.HeroSpawned += OnPlayerCreate; ;
            TogglePickable(true);

            ResetTrigger(null);
        }

        private void OnPlayerCreate(Unit2 evt)
        {
            // A null _weaponAbilityArr lets the newly spawned hero receive a new weapon.
            if (_weaponAbilityArr == null)
            {
                ResetTrigger(evt);
            }

            OnRoomLayoutChanged();
        }

        private void OnDisable()
        {
            TogglePickable(false);
            // Undoes every OnEnable subscription, so a disabled station receives no pickup or
            // spawn events.
            UnitSpawnMgr.Instance.HeroSpawned -= OnPlayerCreate; ;

            _weaponAbilityArr = null;
        }

        void OnRoomLayoutChanged()
        {
        }
        /// <summary>
        /// Fills both item-message dialogs: ItemMessageUI gets the configured weapon name and the
        /// item's level at pos, and ItemMessageUI2 gets the whole item.
        /// </summary>
        public void ShowItemInfo(Rebellion.Item.WeaponItem data, Vector2 pos)
        {
            var weaponData = ConfigManager.Instance.GetWeaponData(data.Id);
            global::Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(
                weaponData.Name,
                data.Level.ToString(),
                pos
                );

            global::Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).ShowItemMessage(
                data
                );
        }

        /// <summary>
        /// Shows a self-hiding dialog bubble at pos; every message of this station goes through
        /// here.
        /// </summary>
        public void PopDialog(string tips, Vector2 pos)
        {
            global::Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
            .PopDialogAutoHide(tips, pos, 0.5f );
        }

        /// <summary>
        /// Runs after the player confirms. Finished listeners fire first, then DropItem runs and
        /// still needs _trigger, and only afterwards is _trigger cleared.
        /// </summary>
        private void OnCreateWeaponResult()
        {
            if (Finished != null)
            {
                Finished();
            }
            DropItem();

            if (_trigger != null)
            {
                _trigger = null;

            }
        }

        void DropItem()
        {
            DropWeaponSet();
        }

        void DropWeaponSet()
        {
            // Reads the hero's components through _trigger, so this must run before
            // OnCreateWeaponResult clears that field; setting _playerHaveAAndB ends further
            // exchanges before the item dialogs are hidden.
            HeroWeaponCmp weapon = _trigger.GetComponent<HeroWeaponCmp>();

            Chapter chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, MapSystem.Instance2.ChapterIndex);

            _playerHaveAAndB = true;

            OnPickupUIHide();

        }


        /// <summary>
        /// Picks one of five fixed weapon ids with equal weight, excluding the ids of the hero's
        /// equipped and backpack weapons, and has HeroWeaponCmp create it at level 1 with the
        /// quality from config.
        /// </summary>
        Rebellion.Item.WeaponItem ResetTrigger(Unit2 controller)
        {
            Unit2 baseCtrl = controller == null ? GameController.Instance.HeroEntity : controller;

            if (baseCtrl == null)
            {
                return null;
            }

            HeroWeaponCmp weaponCmp = baseCtrl.GetSceneComponent<HeroWeaponCmp>();

            int[] weapons = new int[]
            {
                10063,
                10091,
                10075,
                10105,
                10090,
            };

            float[] chances = new float[]{
                0.2f,
                    0.2f,
                    0.2f,
                    0.2f,
                    0.2f
            };

            List<float> chanceList = new List<float>();
            List<int> chanceIdxList = new List<int>();

            Rebellion.Item.WeaponItem equipWeapon = weaponCmp.GetWeapon(0);
            Rebellion.Item.WeaponItem backpackWeapon = weaponCmp.GetBackpackWeapon(0);

            // At most two ids are excluded, so at least three of the five candidates remain and
            // WeightedIndex always has entries.
            var dict = new Dictionary<int, bool>();
            dict[equipWeapon.Id] = true;
            if (backpackWeapon != null)
            {
                dict[backpackWeapon.Id] = true;
            }
           
            // chanceIdxList maps each remaining weight back to its position in weapons; with 10063
            // equipped and 10075 in the backpack, the list holds indices 1, 3 and 4, so a drawn
            // chanceIdx of 1 yields weapons[3], which is 10105.
            for (int i = 0; i < weapons.Length; i++)
            {
                var savedWeaponId = weapons[i];
                if(!dict.ContainsKey(savedWeaponId))
                {
                    chanceList.Add(chances[i]);
                    chanceIdxList.Add(i);
                }
            }

            int chanceIdx = global::Utils.RandomHelper.WeightedIndex(chanceList.ToArray());
            int weaponIdx = chanceIdxList[chanceIdx];

            int weaponId = weapons[weaponIdx];

            WeaponData weaponData = ConfigManager.Instance.GetWeaponData(weaponId);
            int level = 1;
            ItemQuality quality = (ItemQuality)weaponData.Quality;

            // The slot count depends on the chapter and on whether the current map unit is hidden.
            int availableSlotCount = ConfigManager.Instance.CalcWeaponSlotCount(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.CurrentUnit.IsHidden);
            return weaponCmp.CreateWeapon(weaponData, level, quality, availableSlotCount);
        }

        /// <summary>
        /// Shows a fixed farewell bubble above the station, then deactivates it, which also runs
        /// OnDisable.
        /// </summary>
        public void Disappear()
        {
            PopDialog("再见", transform.position + Vector3.up * 2);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// _trigger is stored before the condition check because that check reads it.
        /// </summary>
        public void OnPickUp(UnitController cri)
        {
            int selectedIdx = GetNearestChildIndex(cri);
            Debug.LogError("sel:" + selectedIdx);

            if (_playerHaveAAndB)
            {
                PopDialog(LocalizationManager.Translate("change_gun_combine_tip2"), transform.position + Vector3.up * 2);
                return;
            }

            _trigger = cri;
            if (!ToolsToCheckWeaponCondition())
            {
                return;
            }

            PlayerChoose();
        }

        public void PlayerChoose()
        {
            // A timeScale of 0 pauses scaled time while the popup waits; both button handlers
            // restore it to 1.
            Time.timeScale = 0f;
            Popup popup = Popup.Create(string.Format(LocalizationManager.Translate("change_gun_combine_tip1"), _needGold), null, 0);
            popup.AddAction(LocalizationManager.Translate("button_ok"), OnChooseConfirm);
            popup.AddAction(LocalizationManager.Translate("button_cancel"), OnChooseCancel);
        }

        /// <summary>
        /// Fails when the hero has no backpack weapon, showing a tip and clearing _trigger;
        /// otherwise it stores the chapter's base price in _needGold.
        /// </summary>
        bool ToolsToCheckWeaponCondition()
        {
            HeroWeaponCmp weaponCmp = _trigger.GetComponent<HeroWeaponCmp>();
            
            Rebellion.Item.WeaponItem weapon = weaponCmp.GetWeapon(0);
            Rebellion.Item.WeaponItem backpackWeapon = weaponCmp.GetBackpackWeapon(0);

            bool con1 = backpackWeapon != null;
            if (!con1)
            {
                PopDialog(LocalizationManager.Translate("change_gun_combine_tip3"), transform.position + Vector3.up * 2);
                _trigger = null;

                return false;
            }

            Chapter chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            _needGold = ConfigManager.Instance.ItemPrices.GetBasePrice(chapter);

            return true;
        }

        /// <summary>
        /// Returns the index, counted over all weaponRoot children including inactive ones, of the
        /// active child closest to the hero, or -1 when no child is active. Squared distances keep
        /// the same order without a square root.
        /// </summary>
        int GetNearestChildIndex(UnitController cri)
        {
            Vector2 heroPos = cri.GetComponent<HeroCmp>().GetComponent<ModelCmp>().WorldPosition;
            float minSqrDistance = float.MaxValue;
            int nearestIdx = -1;
            for (int i = 0; i < weaponRoot.childCount; i++)
            {
                Transform child = weaponRoot.GetChild(i);
                if (child.gameObject.activeInHierarchy)
                {
                    float sqrDistance = Vector2.SqrMagnitude((Vector2)child.position - heroPos);
                    if (sqrDistance < minSqrDistance)
                    {
                        minSqrDistance = sqrDistance;
                        nearestIdx = i;
                    }
                }
            }
            return nearestIdx;
        }

        void OnPlayerExit(UnitController controller)
        {
        }

        /// <summary>
        /// Only the hide case matters: losing the outline hides both item dialogs.
        /// </summary>
        public void EnableOutLine(bool enable)
        {
            if (!enable)
            {
                OnPickupUIHide();
            }
        }

        void OnPickupUIHide()
        {
            global::Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
            global::Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
        }

        /// <summary>
        /// Plays a fixed sound and resumes time before finishing, so Finished listeners run at
        /// normal time scale.
        /// </summary>
        void OnChooseConfirm()
        {
            global::Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Time.timeScale = 1f;
            OnCreateWeaponResult();
        }

        /// <summary>
        /// Resumes time and forgets the unit, so the next pickup starts over with a fresh check.
        /// </summary>
        void OnChooseCancel()
        {
            Time.timeScale = 1f;
            _trigger = null;
        }
    }
}
