/*
 * Runs one chest in the world, from its first opening to the handing out of its loot. A hero
 * entering the chest's 2D trigger registers the chest as its pick-up target. The first OnPickUp
 * starts a Spine open animation, and that animation's "open" event rolls the loot into slot 0. The
 * loot is then either fanned out under ItemRoot or handed to a guard creep that drops it on death
 * and destroys the chest. Once the "2" animation completes the chest counts as unlocked, and later
 * pick-ups give the hero the filled slot nearest to it. The trigger callbacks and EnableOutLine
 * share ChestItems, SlotCount, DropItemIndex, IsOutLine and openState to track that nearest slot
 * and show or hide its info dialogs.
 */
using System;
using System.Collections.Generic;
using Rebellion.Item;
using Rebellion.AssetBundles;
using UnityEngine;
using DG.Tweening;
using KVLib;
using Utils;

namespace Rebellion {
    /// <summary>
    /// 宝箱类
    /// </summary>
    public class ChestController : MonoBehaviour, IPickUpTarget {

        /// <summary>
        /// Backing field for Config; its ChestType picks the unlock sound, and the whole object is
        /// passed to ConfigManager.OpenChest when the loot is rolled.
        /// </summary>
        ChestResult config;
        public ChestResult Config {
            get {
                return config;
            }
            set {
                config = value;
            }
        }

        /// <summary>
        /// Count of ItemRoot children that CalculateMinDisIndex and the stay loop scan; it stays 0
        /// until the "open" event sets it to 1, so before that every nearest-slot search returns
        /// -1.
        /// </summary>
        public int SlotCount { get; private set; }

        public const int MaxItemCount = 3;
        /// <summary>
        /// A null entry marks a slot that is empty, either never filled or already taken; the shown
        /// code fills only index 0.
        /// </summary>
        ChestReward[] ChestItems = new ChestReward[MaxItemCount];
        /// <summary>
        /// Slot whose info is currently tracked as nearest to the hero; -1 means none, and every
        /// reader checks for -1 before indexing ChestItems with it.
        /// </summary>
        int DropItemIndex = -1;

        public string SpawnCreepEffect = "creep/SpawnBoxMonsterEffect";
        /// <summary>
        /// -1 means no guard creep; any other value, set through CreepSpawnId, is the creep id
        /// passed to SpawnCreep when the chest opens.
        /// </summary>
        int BoxMonsterID = -1;

        /// <summary>
        /// Counts the filled slots left; each successful pick-up lowers it by one, and at 0 the
        /// chest switches to looping animation "4" and stops attracting the hero.
        /// </summary>
        public int RemainingItems { get; private set; }
        /// <summary>
        /// Child i of ItemRoot is the visual for slot i, so the child order must match the
        /// ChestItems indices.
        /// </summary>
        Transform ItemRoot;

        public event Action<ChestController> UnlockStarted;//宝箱开始解锁回调
        public event Action<ChestController> Unlocked;//宝箱解锁成功回调

        /// <summary>
        /// Set only by EnableOutLine; gates whether OnTriggerStay2D and the unlock-complete handler
        /// show item info.
        /// </summary>
        bool IsOutLine;
        Spine.Unity.SkeletonAnimation skeletonAmination;
        /// <summary>
        /// Moves to Unlocking when the first OnPickUp begins opening and to Unlock when animation
        /// "2" completes; IsLock, IsUnlocking and IsUnlock all read only this field.
        /// </summary>
        ChestState openState;

        public int CreepSpawnId {
            get {
                return BoxMonsterID;
            }
            set {
                BoxMonsterID = value;
            }
        }
        private void Awake() {
            skeletonAmination = GetComponent<Spine.Unity.SkeletonAnimation>();
            ItemRoot = transform.Find("ItemRoot");
        }

        public void Upgrade() {
         
            
        }

        public void UpgradeToMax() { 
        
         
        }

        private void OnTriggerEnter2D(Collider2D other) {
            var unitComponent = other.GetComponentInParent<UnitController>();
            if (unitComponent) {

                // The hero is taken while the chest is not yet unlocked, which includes Unlocking,
                // or while unlocked items remain; an emptied chest ignores heroes entirely.
                if (!IsUnlock() || (IsUnlock() && RemainingItems > 0)) {

                    if (unitComponent.Data.Kind != UnitKind2.Hero) {
                        return;
                    }
                    Debug.Log("英雄靠近宝箱！");
                    HeroCmp heroCmp=unitComponent.GetComponent<HeroCmp>();
                    // When unlocked with RemainingItems above 0, some slot below SlotCount is
                    // filled, so index is at least 0 here; while locked it may be -1, but it is
                    // only used once IsUnlock() holds.
                    var index = CalculateMinDisIndex(unitComponent.transform.position);

                    // Preselecting the nearest slot makes OnTriggerStay2D return early for that
                    // same slot, so its info is not shown until the nearest slot changes or
                    // EnableOutLine is called.
                    if (IsUnlock()&& ChestItems[index] != null) {
                        DropItemIndex = index;
                    }
                    heroCmp.RegisterPickUpEvent(this);
                }
             
            }
            
        }
        /// <summary>
        /// Runs every physics step while the hero overlaps, and acts only after unlocking and only
        /// when the nearest filled slot differs from the one already tracked.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other) {
            var unitComponent = other.GetComponentInParent<UnitController>();
            if (unitComponent) {        

                if (unitComponent.Data.Kind != UnitKind2.Hero) {
                    return;
                }
                if (!IsUnlock()) {
                    return;
                }
                var index = CalculateMinDisIndex(unitComponent.transform.position);
                // This check also guards the empty chest: after the last pick-up both index and
                // DropItemIndex are -1, so the method returns before ChestItems is indexed with
                // -1.
                if (index == DropItemIndex) {
                    return;
                }
                if (ChestItems[index] == null) {
                    return;
                }

                // With the outline on, the loop shows info only for the slot equal to index, 0.2
                // units above that child's position.
                if (IsOutLine) {
                  
                    for (int i = 0; i < SlotCount; i++) {
                   
                        var item = ItemRoot.GetChild(i);
                        if (i == index) {
                            var itemInfo = ChestItems[index];
                            ShowItemInfo(itemInfo, ItemRoot.GetChild(index).position + new Vector3(0, 0.2f));
                        }
                    }
                }else {
                    for (int i = 0; i < SlotCount; i++) {

                        var item = ItemRoot.GetChild(i);
                    }
                }

                // Recorded even when the outline is off, so a later EnableOutLine(true) can show
                // this slot's info directly.
                DropItemIndex = index;
              
                
            }
        }

        private void OnTriggerExit2D(Collider2D other) {
            var unitComponent = other.GetComponentInParent<UnitController>();
            if (unitComponent) {

                if (unitComponent.Data.Kind != UnitKind2.Hero) {
                    return;
                }

                // The chest is unregistered from the hero first; DropItemIndex is then cleared
                // only when it still points at a filled slot.
                unitComponent.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
                if (DropItemIndex == -1) {
                    return;
                }
                if (ChestItems[DropItemIndex] == null) {
                    return;
                }

                DropItemIndex = -1;             
            }
            
        }

        /// <summary>
        /// 玩家开启宝箱
        /// </summary>
        public void OnPickUp(UnitController unit) {

            // The method has two phases: once unlocked it hands out the nearest item, and before
            // that it starts the one-time opening sequence.
            var heroCmp = unit.GetComponent<HeroCmp>();
            if (IsUnlock()) {
                if (RemainingItems>0) {
                    // The model's world position is used rather than the hero transform to find
                    // the nearest slot.
                    var pos = heroCmp.GetComponent<ModelCmp>().WorldPosition;
                    int dropIndex = CalculateMinDisIndex(pos);
                    if (ChestItems[dropIndex] != null) {
                        var itemTran = ItemRoot.GetChild(dropIndex);
                        // If PickUpItem returns false, the slot, the count and the tracked index
                        // stay as they were, and the item remains in the chest.
                        if (heroCmp.PickUpItem(ChestItems[dropIndex], itemTran.position)) {
                            ChestItems[dropIndex] = null;
                            RemainingItems--;
                            DropItemIndex = -1;
                            if (RemainingItems <= 0) {
                                skeletonAmination.state.SetAnimation(0, "4", true);
                            }

                            // The slot's sprite is cleared and both info dialogs are hidden, since
                            // the item they described is gone.
                            ItemRoot.GetChild(dropIndex).GetComponent<SpriteRenderer>().sprite = null;
                            Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
                            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
                        }


                    }
                }
                

            } else {
                // Because openState leaves the idle locked state right below, the sound,
                // animations and handler subscriptions run only for the first pick-up; calls made
                // while Unlocking do nothing.
                if (!IsUnlocking()) {
                    // Each ChestType has its own sound id, and any type not listed falls back to
                    // the same id as wooden.
                    switch (Config.ChestType) {
                        case ChestType.basement:
                            Singleton<SoundManager>.Instance.PlaySound(9001, false);
                            break;
                        case ChestType.wooden:
                            Singleton<SoundManager>.Instance.PlaySound(9012, false);
                            break;
                        case ChestType.silver:
                            Singleton<SoundManager>.Instance.PlaySound(9013, false);
                            break;
                        case ChestType.golden:  
                            Singleton<SoundManager>.Instance.PlaySound(9014, false);
                            break;
                        case ChestType.devil:
                            Singleton<SoundManager>.Instance.PlaySound(9015, false);
                            break;
                        default:
                            Singleton<SoundManager>.Instance.PlaySound(9012, false);
                            break;
                    }

                    // The state is set before the animations start, so IsUnlocking blocks re-entry
                    // straight away.
                    openState = ChestState.Unlocking;
                    // Animation "2" plays once on track 0, with "3" queued after it to loop with
                    // no delay.
                    skeletonAmination.state.SetAnimation(0, "2", false);
                    skeletonAmination.state.AddAnimation(0, "3", true, 0);

                    // Serves both as the slide duration and as the fade-in time for each slot.
                    float orderDelay = 0.5f;
                    // Runs on each Spine event; only the event named "open" rolls and places the
                    // loot.
                    skeletonAmination.state.Event += (trackEntry, eve) => {
                        if (string.Equals(eve.Data.Name,"open")) {

                            var item = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, Config, false);
                           
                            #region 显示宝箱掉落物

                            // Exactly one slot is filled, so SlotCount and RemainingItems are both
                            // 1 from here on.
                            SlotCount = RemainingItems = 1;
                            var stats = ModuleLocator.Get<GameStatistics>();
                            // The item's database entry provides the texture that becomes slot 0's
                            // sprite.
                            ItemDataBase dataBase = ConfigManager.Instance.GetPickUpItemData(item.ItemType, item.Id);

                            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(dataBase.Texture);

                            ItemRoot.GetChild(0).GetComponent<SpriteRenderer>().sprite = sprite;

                            #region 捡到武器获取成就

                            switch (item.ItemType) {

                                case ItemKind.Weapon:
                                    // Weapons get three empty property entries, and that length
                                    // later becomes the random-ability count when the weapon is
                                    // rebuilt.
                                    item.Properties = new KeyValue[3];
                                    // The stat increased is the StatType2 value 10 plus the
                                    // quality's integer value; for example, quality value 2
                                    // increments StatType2 value 12.
                                    stats.IncrementStat((StatType2)(10 + (int)item.Quality), 1);
                                    stats.IncrementStat(StatType2.CollecttedWeapon, 1);
                                    break;

                                case ItemKind.Ornament:
                                    OrnamentData ornamentData = dataBase as OrnamentData;
                                    // Ornaments get one property per ability, each loaded from the
                                    // ornament's AbilityFile.
                                    item.Properties = new KeyValue[ornamentData.Abilities.Length];
                                    for (int i = 0; i < ornamentData.Abilities.Length; ++i) {
                                        var getAblityTable = ConfigManager.Instance.GetAbility(ornamentData.AbilityFile, ornamentData.Abilities[i]);
                                        item.Properties[i] = getAblityTable;
                                    }

                                break;

                            }

                            #endregion 捡到武器获取成就

                            //记录掉落物品
                            ChestItems[0] = item;
                            #endregion
                            //出怪点
                            if (BoxMonsterID != -1) {
                                // The effect is placed at the chest, and the room found at the
                                // chest's position is passed to the spawned creep.
                                AssetBundleManager.GetRecycledGameObject(SpawnCreepEffect, true).transform.position = transform.position;
                                var mapInfo = MapSystem.Instance2.Maps.FindRoomAt(transform.position);

                                var monster = UnitSpawnMgr.Instance.SpawnCreep(BoxMonsterID, transform.position, mapInfo, UnitKind.Creep,true);
                                // The count and the items are copied here, so the death handler
                                // still has the loot after ChestItems' owner is destroyed.
                                var count = RemainingItems;
                                List<ChestReward> items = new List<ChestReward>(count);
                                for (int i = 0; i < count; ++i) {
                                    items.Add(ChestItems[i]);
                                }
                                monster.GetComponent<DeathComponent>().Died += (unitCtrl) =>{
                                    var pos = unitCtrl.GetController().transform.position;
                                   
                                    for (int i = 0; i < count; i++) {
                                        var itemInfo = items[i];
                                        switch (itemInfo.ItemType) {
                                            case ItemKind.Weapon:
                                            var weaponData = ConfigManager.Instance.GetWeaponData(itemInfo.Id);
                                            WeaponItem itemState = null;
                                            // Weapons are rebuilt as a GunItem or a SwordItem
                                            // based on WeaponType; intrinsic abilities load before
                                            // the rolled properties are added.
                                            if ((WeaponKind)weaponData.WeaponType == WeaponKind.Gun) {
                                                itemState = new GunItem(weaponData as GunData,  itemInfo.Count, (ItemQuality)weaponData.Quality, itemInfo.Properties.Length);
                                            } else {
                                                itemState = new SwordItem(weaponData as SwordData,  itemInfo.Count, (ItemQuality)weaponData.Quality, itemInfo.Properties.Length);
                                            }
                                            itemState.LoadIntrinsicAbilities();
                                                itemState.AddRandomAbilityDatas(itemInfo.Properties) ;
                                                

                                                MapSystem.Instance2.DropItemManager.DropManualItem(pos, itemState);
                                                break;

                                            case ItemKind.Ornament:
                                            // Ornaments are dropped by id alone, and their
                                            // Properties are not used on this path.
                                            MapSystem.Instance2.DropItemManager.DropOrnament(pos, itemInfo.Id);
                                            break;
                                        }
                                    }
                                    if (UnityEngine.Random.value < 0.5f)
                                    {
                                       
                                        MapSystem.Instance2.DropItemManager.SpawnCoins(pos, 5, default, default, 3);
                                    }
                                    else
                                    {
                                        MapSystem.Instance2.DropItemManager.DropLifeFlask(pos, 0);
                                    }
                                };
                                // With a guard creep, the chest object is removed and the slot
                                // layout below never runs. The creep's death drops the rolled
                                // loot, plus one extra: a coin drop or a small health bottle, with
                                // about even odds since Random.value lies in [0, 1). The hero
                                // standing at it lets go of it first (no trigger exit comes from
                                // a destroyed chest).
                                heroCmp.UnRegisterPickUpEvent(this);
                                Destroy(gameObject);
                                return;
                            }

                            // Slots are spaced 1.8 apart and centred on the chest: one slot lands
                            // at x 0, and three would land at -1.8, 0 and 1.8.
                            float barDis = 1.8f;
                            //宝箱位置
                            float startPosX = -(SlotCount - 1) * barDis / 2;
                            // Every child of ItemRoot is animated, not only the first SlotCount,
                            // and startPosX keeps advancing for each one.
                            foreach (Transform tran in ItemRoot) {
                                var renderer = tran.GetComponent<SpriteRenderer>();
                                Vector2 originalPos = Vector2.zero;
                                // Only children with a sprite are pivot-aligned, and the local
                                // position that results is kept as an offset added to the slide
                                // target.
                                if (renderer.sprite) {
                                    GeometryUtils.AlignByPivot(renderer);
                                    originalPos = tran.localPosition;                                 
                                }
                                // Each child starts just below the centre, fully transparent, and
                                // then slides up to its slot over orderDelay.
                                tran.localPosition = new Vector2(0, -0.3f);                               
                                renderer.color = new Color(1f, 1f, 1f, 0);


                                var tween = tran.DOLocalMove(new Vector2(startPosX, 0.3f) + originalPos, orderDelay);

                                float time = 0;
                                // Alpha follows elapsed time over orderDelay; for example, after
                                // 0.25 s it reaches 0.5, and updates stop when the tween ends.
                                tween.onUpdate += () => {
                                    renderer.color = new Color(1f, 1f, 1f, (time += UnityEngine.Time.deltaTime) / orderDelay);
                                };
                                startPosX += barDis;
                            }
                        }
                    };
                    skeletonAmination.state.Complete += (trackEntry) => {                      
                        // The name check ignores the repeated completions of the looping "3", so
                        // only the one-shot "2" sets Unlock.
                        if (trackEntry.Animation.Name=="2") {
                            openState = ChestState.Unlock;
                            // heroCmp is the hero from the opening call, so the info shown is for
                            // the slot nearest to that hero when the animation ends.
                            if (IsOutLine) {
                                //展示宝箱物品信息    
                                var pos = heroCmp.GetComponent<ModelCmp>().WorldPosition;
                                DropItemIndex = CalculateMinDisIndex(pos);
                                var dropItemTran = ItemRoot.GetChild(DropItemIndex);
                                var item = ChestItems[DropItemIndex];
                                ShowItemInfo(item, dropItemTran.position + new Vector3(0, 0.2f));
                            }
                            
                            // Raised after openState changes, so listeners already see IsUnlock()
                            // as true.
                            Unlocked?.Invoke(this);
                        }
                    };

                    // UnlockStarted fires synchronously inside OnPickUp, before any animation
                    // event, followed by the opened-chest stat.
                    if (UnlockStarted != null) {
                        UnlockStarted(this);
                    }
                    ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.OpenedTreasureBox, 1);


                }

            }
        }

        //计算英雄与箱子物品的最短距离
        int CalculateMinDisIndex(Vector2 heroPos) {
            // Squared distances keep the same order as real distances without a square root; the
            // strict < keeps the lower index on ties, and -1 is returned when none of the first
            // SlotCount slots is filled.
            float minValue = float.MaxValue;
            int index = -1;
            for (int i = 0; i < SlotCount; i++) {
                if (ChestItems[i] != null) {
                    float val = Vector2.SqrMagnitude((Vector2)ItemRoot.GetChild(i).position - heroPos);
                    if (val < minValue) {
                        minValue = val;
                        index = i;
                    }
                }
            }

            return index;
        }

        public bool IsLock() {
            // True for every state other than Unlock, including Unlocking.
            return openState != ChestState.Unlock;
        }

        public bool IsUnlocking() {
            return openState == ChestState.Unlocking;
        }

        public bool IsUnlock() {
            return openState == ChestState.Unlock;
        }

        /// <summary>
        /// A weapon shows both dialogs, the detailed one fed with the reward and the short one with
        /// the weapon's name and count. An ornament shows only its name. An ability shows its
        /// translated name, ":", and the translation of its name plus DescriptionSuffix. Other
        /// kinds show nothing.
        /// </summary>
        public void ShowItemInfo(ChestReward itemInfo, Vector2 pos) {
            switch (itemInfo.ItemType) {
                case ItemKind.Weapon:
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).ShowItemMessage(itemInfo);

                    var weapon = ConfigManager.Instance.GetWeaponData(itemInfo.Id);
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(weapon.Name, itemInfo.Count.ToString(), pos);
                    break;
                case ItemKind.Ornament:
                    var ornament = ConfigManager.Instance.GetOrnamentData(itemInfo.Id);
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(ornament.Name, pos);
                    break;
                case ItemKind.Ability:
                    var ability = ConfigManager.Instance.GetRandomItemAbilityData(itemInfo.Id);
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate(ability.Name)+":"+LocalizationManager.Translate(ability.Name + GameConfig.DescriptionSuffix), pos);

                    break;
            }
        }

        public void EnableOutLine(bool isEnable) {

            IsOutLine = isEnable;
            // The short-circuit checks IsUnlock() and DropItemIndex != -1 before indexing
            // ChestItems, so turning the outline on or off before unlocking only hides the
            // dialogs.
            if (IsUnlock() && DropItemIndex!=-1 && ChestItems[DropItemIndex] != null) {
                var itemInfo = ChestItems[DropItemIndex];
                var dropItemTran = ItemRoot.GetChild(DropItemIndex);
                // Enabling repeats ShowItemInfo's display at the tracked slot, and for abilities
                // it also shows AbilityDisplay; disabling hides all three.
                if (isEnable) {
                  
                    switch (itemInfo.ItemType) {
                        case ItemKind.Weapon:
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).ShowItemMessage(itemInfo);

                            var weapon = ConfigManager.Instance.GetWeaponData(itemInfo.Id);
                            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(weapon.Name, itemInfo.Count.ToString(), dropItemTran.position + new Vector3(0, 0.2f));
                            break;
                        case ItemKind.Ornament:
                            var ornament = ConfigManager.Instance.GetOrnamentData(itemInfo.Id);
                            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(ornament.Name, dropItemTran.position + new Vector3(0, 0.2f));
                        
                            break;
                        case ItemKind.Ability:
                        
                            var ability = ConfigManager.Instance.GetRandomItemAbilityData(itemInfo.Id);
                            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate(ability.Name) + ":" + LocalizationManager.Translate(ability.Name + GameConfig.DescriptionSuffix), dropItemTran.position + new Vector3(0, 0.2f));

                            GameUI.Instance.AbilityDisplay.Show();
                        

                        break;
                    }


                } else {
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
                    GameUI.Instance.AbilityDisplay.Hide();

                }

            } else {
                // With no tracked, filled slot, both item dialogs are hidden but AbilityDisplay is
                // left as it was.
                Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();

            }

        }

    }

}
