/*
 * Rolls new random abilities for one hero weapon, shows them as cards, and on confirmation flies
 * each card onto the matching icon of the item message panel before writing the ability into the
 * weapon. Start hides the cards behind the tip prompt. Show then picks the equipped or backpack
 * weapon from m_weaponPos, and ResetAbilitiesInfo fills m_newRandomAbilities and m_oldAbilityInfos
 * per slot. The OK button shows the cards and starts MoveWeaponAbilities, whose per-slot promise
 * callbacks add or replace the ability, push the stored icon info to the panel and raise
 * AbilityChanged. SettingUIByWeaponAbility must run before Start for its weapon choice to apply.
 */
using DG.Tweening;
using KVLib;
using Rebellion.AssetBundles;
using Rebellion.Item;
using Promises;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// 替换武器词条界面
    /// </summary>
    public class RepleceWeapon2AbilityUI : WindowBase
    {
        /// <summary>
        /// Pooled effect prefab for the flying cube; MoveToAbilityUI fetches one per slot and
        /// despawns it when the flight ends.
        /// </summary>
        private const string c_effAbilityCube = "ui/AbilityCube";
        private Transform m_items;
        /// <summary>
        /// Card widgets Items/AbilityItem0..2, a fixed c_abilityCount entries, so slot indices used
        /// on them must stay below 3.
        /// </summary>
        private Transform[] m_abilityItems = new Transform[c_abilityCount];

        /// <summary>
        /// Per-slot display data (icon, label, tooltip) of the rolled abilities, sized to the
        /// weapon's slot count; a slot whose roll was skipped stays null.
        /// </summary>
        private ItemIconEntry[] m_oldAbilityInfos;
        /// <summary>
        /// Rolled ability key per slot, same length as m_oldAbilityInfos; null marks a slot that
        /// keeps its current ability.
        /// </summary>
        private List<string> m_newRandomAbilities;
        private ItemMessageUI3 m_itemMessageUI;
        private string m_mark;
        private const int c_abilityCount = 3;
        /// <summary>
        /// 0 selects the equipped weapon, any other value the first backpack weapon; set by
        /// SettingUIByWeaponAbility.
        /// </summary>
        int m_weaponPos;

        //装备中的武器
        private Item.WeaponItem m_oldWeapon;
        //英雄武器组件
        private HeroWeaponCmp m_heroWeaponCmp;

        /// <summary>
        /// 提示界面
        /// </summary>
        private Transform m_tip;
        /// <summary>
        /// 提示界面的确认按钮
        /// </summary>
        private Button m_tipOkBtn;
        private Button m_tipCancelBtn;

        /// <summary>
        /// Handle of the running MoveWeaponAbilities coroutine so OnDestroy can stop it.
        /// </summary>
        private Coroutine m_timer = null;

        //载入一个武器时候修改的items大小
        private int m_abilityCount = 1;

        private int m_currentAbility;

        /// <summary>
        /// Raised after each slot is added or replaced, with the hero weapon component's
        /// controller.
        /// </summary>
        public event Action<UnitController> AbilityChanged;
        public event Action ReplaceStarted;

        private void Awake()
        {
            m_tip = transform.Find("tip");
            m_tipOkBtn = transform.Find("tip/btnOk").GetComponent<Button>();
            m_tipCancelBtn = transform.Find("tip/btnCancel").GetComponent<Button>();
            m_tipOkBtn.onClick.AddListener(OnTipOkButtonClick);
            m_items = transform.Find("Items");
            // Caches the three card transforms by child name; a missing child leaves a null entry.
            for (int i = 0; i < c_abilityCount; ++i)
            {
                m_abilityItems[i] = transform.Find("Items/AbilityItem" + i);
            }
        }

        void Start()
        {
            m_itemMessageUI = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null);
            // Starts in prompt state, cards hidden and tip shown, until the OK button is clicked.
            OnTipCancelButtonClick();
            // Show rolls the abilities, so m_weaponPos must already be set at this point.
            Show();
        }

        private void OnDestroy()
        {
            m_oldAbilityInfos = null;
            m_newRandomAbilities = null;
            m_oldWeapon = null;
            m_heroWeaponCmp = null;
            // Stopping the coroutine ends the two-second wait or the slot loop; flights already
            // launched are DOTween tweens and keep running.
            if (m_timer != null)
            {
                StopCoroutine(m_timer);
                m_timer = null;
            }
            m_tipOkBtn.onClick.RemoveAllListeners();
        }

        private void OnTipOkButtonClick()
        {
            SetActiveAbility(true);
            // The handle is kept so OnDestroy can stop the sequence if the window goes away during
            // the delay.
            m_timer = StartCoroutine(MoveWeaponAbilities());

            if (ReplaceStarted != null)
            {
                ReplaceStarted();
            }
        }

        private void OnTipCancelButtonClick()
        {
            SetActiveAbility(false);
        }
        /// <summary>
        /// Switches between two exclusive states: true shows the cards and hides the tip, false
        /// does the reverse.
        /// </summary>
        public void SetActiveAbility(bool _isShow)
        {
            m_items.gameObject.SetActive(_isShow);
            m_tip.gameObject.SetActive(!_isShow);
        }

        /// <summary>
        /// Returns false only when the config's space-separated ExcludeWeapons list holds the
        /// category; no list or no match returns true, so true means the ability may be used.
        /// Example: "2 5" with category 5 gives false; tokens that fail to parse are skipped.
        /// </summary>
        private bool IsInExcludeWeapons(KeyValue abilityConfig, int currentWeaponCategory)
        {
            var excludeWeapons = abilityConfig["ExcludeWeapons"];
            if (excludeWeapons != null)
            {
                string[] excludeWps = excludeWeapons.Value.Split(' ');
                foreach (var wp in excludeWps)
                {
                    if (Int32.TryParse(wp, NumberStyles.Number, null, out var weaponType))
                    {
                        if (weaponType == currentWeaponCategory) return false;
                    }
                }
            }

            return true;
        }

        //这个方法里面决定了保留了几个词条
        private void ResetAbilitiesInfo()
        {
            // The slot count comes from the weapon, so both per-slot arrays match it; card widgets
            // exist for at most c_abilityCount slots.
            m_abilityCount = m_oldWeapon.SlotCount;
            m_oldAbilityInfos = new ItemIconEntry[m_abilityCount];

            // Keys already given to a slot; a repeated draw leaves that slot unrolled instead of
            // drawing again.
            var has = new Dictionary<string, bool>();
            // Filled with nulls so unrolled slots read as null in MoveWeaponAbilities.
            m_newRandomAbilities = new List<string>(new string[m_abilityCount]);
            int v = 0;
            for (; v < m_abilityCount; v++)
            {
                string abilityName = Singleton<RandomItemAbilityPool>.Instance.RandomUnlockedAbilityKey();
                if (!has.ContainsKey(abilityName))
                {
                    string abilityName_temp = abilityName;
                    // The card's name and texts come from abilityName, while its icon and
                    // exclusion list come from this separately drawn config filtered by the
                    // weapon's category.
                    List<KeyValue> abilityKeyValues = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(1, m_oldWeapon.WeaponData.Category);
                    if (abilityKeyValues.Count > 0)
                    {
                        var configPair = abilityKeyValues[0];

                        // The slot is filled only when the category is not excluded; otherwise it
                        // stays null and keeps its ability.
                        if (IsInExcludeWeapons(configPair, m_oldWeapon.WeaponData.Category))
                        {
                            has[abilityName] = true;
                            m_newRandomAbilities[v] = abilityName_temp;
                            RefreshItemUI(abilityName_temp, configPair, v);
                        }
                    }
                }
            }
            has = null;
            // v equals m_abilityCount here, so this hides the unused cards; for example SlotCount
            // 2 hides only AbilityItem2.
            for (; v < c_abilityCount; ++v)
            {
                m_abilityItems[v].gameObject.SetActive(false);
            }
        }

        private IEnumerator MoveWeaponAbilities()
        {
            // Two-second pause after OK before any card flies.
            yield return new WaitForSeconds(2f);

            // All flights start in the same frame and run in parallel; the loop does not wait for
            // any of them.
            for (var i = 0; i < m_abilityCount; ++i)
            {
                // A slot left unrolled keeps its ability: no flight, no change.
                if (m_newRandomAbilities[i] == null) continue;
                var pos = m_itemMessageUI.GetAbilityIcon(i).transform.position;

                var itemMessageUi = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null);

                // The card is hidden as the cube effect takes its place at the same position.
                m_abilityItems[i].gameObject.SetActive(false);

                // The callback uses the slot passed to Resolve, not the loop variable, so each
                // flight updates its own slot.
                MoveToAbilityUI(pos, i).OnResolved(entry =>
                {
                    var oldAbility = m_oldWeapon.RandomAbilityDatas[entry];
                    // With no old ability in the slot the new one is added; otherwise the old one
                    // is swapped out.
                    if (oldAbility == null)
                        AddWeaponAbility(m_heroWeaponCmp, m_newRandomAbilities[entry], entry);
                    else if (entry < m_oldWeapon.RandomAbilityDatas.Length)
                        TryReplaceWeaponAbility(m_heroWeaponCmp, oldAbility.Key, m_newRandomAbilities[entry], entry);
                    else
                        AddWeaponAbility(m_heroWeaponCmp, m_newRandomAbilities[entry], entry);

                    // Copies the icon, name and tooltip stored by RefreshItemUI onto the panel
                    // icon the cube landed on, then shakes it.
                    UpdateAbility(entry);
                    itemMessageUi.AbilityIconShake(entry);
                });
            }
            yield return null;
        }

        private void RefreshItemUI(string _abilityName, KeyValue _abilityConfig, int _slotId)
        {
            // The config must carry AbilityTexture, the asset name of the icon sprite.
            var AbilityTexture = _abilityConfig["AbilityTexture"].Value;

            var abilityText = LocalizationManager.Translate(_abilityName);
            // The description key is the ability key plus GameConfig.DescriptionSuffix.
            var abilityDesc = LocalizationManager.Translate(_abilityName + GameConfig.DescriptionSuffix);

            var item = m_abilityItems[_slotId];

            var nameText = item.Find("AbilityName").GetComponent<Text>();
            var descText = item.Find("AbilityDesc").GetComponent<Text>();

            nameText.text = abilityText;
            descText.text = abilityDesc;

            var iconSprite = AssetBundleManager.LoadAsset<Sprite>(AbilityTexture);
            item.Find("AbilityIcon").GetComponent<Image>().sprite = iconSprite;

            //记录每个词条的信息
            var abilityInfo = new ItemIconEntry();
            abilityInfo.Icon = iconSprite;
            abilityInfo.Label = abilityText;
            abilityInfo.Tooltip = abilityDesc;

            // Stored for UpdateAbility, which copies it to the item panel once this slot's flight
            // ends.
            m_oldAbilityInfos[_slotId] = abilityInfo;

            Debug.Log("name:" + _abilityName + ",n:" + abilityText);
        }

        /// <summary>
        /// 显示ui并设置状态。
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);

            // The weapon is read from the hero again on each Show.
            Unit2 hC = GameController.Instance.HeroEntity;
            m_heroWeaponCmp = hC.GetSceneComponent<HeroWeaponCmp>();

            if (m_weaponPos == 0)
            {
                m_oldWeapon = m_heroWeaponCmp.GetWeapon(0);
            }
            else
            {
                m_oldWeapon = m_heroWeaponCmp.GetBackpackWeapon(0);
            }
            // The panel shows the weapon before the roll, and its ability icons are the flight
            // targets.
            Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).ShowItemMessageEx(m_oldWeapon);

            // Each Show rolls a fresh set and overwrites both per-slot arrays.
            ResetAbilitiesInfo();
        }

        /// <summary>
        /// 移动武器词条
        /// </summary>
        /// <param name="targetPos">目标的位置</param>
        /// <param name="_slot">槽位置</param>
        /// <returns>返回一个实例提供绑定</returns>
        private IPromise<int> MoveToAbilityUI(Vector3 targetPos, int _slot)
        {
            var promise = new Promise2<int>();
            var itemMessage = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null);
            //技能按钮这里在移动词条的时候是不能用的
            itemMessage.DisabledRepleceAbilityButton();

            var target = AssetBundleManager.GetRecycledGameObject(c_effAbilityCube, true);
            // Starting scale, which shrinks to 74% over the flight.
            target.transform.localScale = new Vector3(100, 100, 20);
            // Passing false keeps local values, so the localScale set above stays as is under the
            // new parent.
            target.transform.SetParent(transform.parent, false);
            var sr = target.transform.Find("Front").GetComponent<SpriteRenderer>();

            // Both ends are converted into the parent's local space because the flight writes
            // localPosition.
            Vector3 from = target.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(m_abilityItems[_slot].position);
            target.transform.localPosition = from;

            // 将世界空间的 targetPos 转到 target 的父物体的本地坐标空间
            Vector3 to = target.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(targetPos);
            // 加速度
            Vector3 acceleration = target.transform.parent.worldToLocalMatrix.MultiplyVector(new Vector3(0, -50, 50));
            // 动画时间
            float animateTime = 0.7f;
            // x轴方向的速度是一定的
            float vx = (to.x - from.x) / animateTime;
            // y轴方向的初速度
            float vy0 = (to.y - from.y) / animateTime - 0.5f * acceleration.y * animateTime;
            // z轴方向的速度
            float vz = -acceleration.z * animateTime / 2;
            // Position(t) = from + speed·t + ½·acceleration·t². vy0 makes y reach to.y at t = 0.7:
            // with dy = 100 and acceleration.y = -50, vy0 = 142.86 + 17.5 = 160.36. vz = -az·T/2
            // brings z back to from.z at the end, shifting it by -az·T²/8 at mid-flight (about
            // -3.06 for az = 50). x moves at a constant vx, so it lands on to.x when acceleration
            // has no x part.
            var speed = new Vector3(vx, vy0, vz);
            // 使用DOTween实现

            //**抛物线飞行
            DOTween.To((float t) => {
                // 运动物体的 分运动 和 合运动
                target.transform.localPosition = from + speed * t + 0.5f * acceleration * t * t;
            }, 0, animateTime, animateTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The tween parameter runs from 0 to 0.7 over 0.7 seconds with linear ease, so t
                // is elapsed seconds; at the end the cube returns to the pool and the promise
                // resolves with the slot.
                TrashMan.despawn(target);
                promise.Resolve(_slot);
            });
            //**旋转抛物线
            target.transform.DORotate(new Vector3(-360, 0, 0), animateTime, RotateMode.FastBeyond360).SetEase(Ease.Linear);

            // Scale and rotation tweens share the flight's duration, so all three end together.
            Vector3 targetScale = target.transform.localScale * 0.74f;
            target.transform.DOScale(targetScale, animateTime)
                .SetEase(Ease.Linear); 

            // Returned before the flight ends; callers act in OnResolved.
            return promise;
        }

        public void UpdateAbility(int _slot)
        {
            // Reads the entry RefreshItemUI stored; an unrolled slot has none, so this is called
            // only for rolled slots.
            var _abilityInfo = m_oldAbilityInfos[_slot];
            Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).UpdateAbilityMessage(_slot, _abilityInfo.Icon, _abilityInfo.Label, _abilityInfo.Tooltip);
        }

        public override void CloseWindow()
        {
            base.CloseWindow();
            // Also hides the item panel this window used as its flight target.
            Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).gameObject.SetActive(false);
        }

        private void AddWeaponAbility(HeroWeaponCmp _heroWeaponCmp, string _abilityName, int _slot)
        {
            // The equipped weapon uses m_weaponPos (0 here); backpack weapons always use index 0.
            if (m_weaponPos == 0)
            {
                _heroWeaponCmp.AddWeaponAbility(_abilityName, m_weaponPos, _slot);
            }
            else
            {
                _heroWeaponCmp.AddBackWeaponAbility(_abilityName, 0, _slot);
            }

            AbilityChanged?.Invoke(_heroWeaponCmp.Controller);
        }

        private void TryReplaceWeaponAbility(HeroWeaponCmp _heroWeaponCmp, string oldAbility, string newAbility, int _slot)
        {
            if (m_weaponPos == 0)
            {
                // The slot's old ability is removed before the new one is added to it.
                _heroWeaponCmp.RemoveWeaponAbility(m_weaponPos, _slot);
                _heroWeaponCmp.AddWeaponAbility(newAbility, m_weaponPos, _slot);
            }
            else
            {
                // The backpack path removes by the old ability's key rather than by slot.
                _heroWeaponCmp.RemoveBackWeaponAbility(oldAbility, 0);
                _heroWeaponCmp.AddBackWeaponAbility(newAbility, 0, _slot);
            }

            AbilityChanged?.Invoke(_heroWeaponCmp.Controller);
        }

        /// <summary>
        /// Re-reads the weapon, looks up the m_mark ability config and runs the same ExcludeWeapons
        /// test as IsInExcludeWeapons; when allowed it hides the cards and shows the tip, otherwise
        /// it shows the weapon_cant_replece_this_ability message.
        /// </summary>
        private void ReplaceWeaponAbility(int _num)
        {
            var heroWeaponCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
            Item.WeaponItem _tempWeapon;
            if (m_weaponPos == 0)
            {
                _tempWeapon = heroWeaponCmp.GetWeapon(0);
            }
            else
            {
                _tempWeapon = heroWeaponCmp.GetBackpackWeapon(0);
            }
            KeyValue _tempConfigPair = ConfigManager.Instance.GetAbility("Item/rand_abilities", m_mark);
            bool isInEx = true;
            var excludeWeapons = _tempConfigPair["ExcludeWeapons"];
            if (excludeWeapons != null)
            {
                string[] excludeWps = excludeWeapons.Value.Split(' ');
                foreach (var wp in excludeWps)
                {
                    if (Int32.TryParse(wp, NumberStyles.Number, null, out var weaponType))
                    {
                        if (weaponType == _tempWeapon.WeaponData.Category) isInEx = false;
                    }
                }
            }
            if (isInEx)
            {
                var endPos = Singleton<DialogManager>.Instance.Find<ItemMessageUI3>(null).GetAbilityIcon(_num).transform.position;

                SetActiveAbility(false);
            }
            else
            {
                Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show(LocalizationManager.Translate("weapon_cant_replece_this_ability"), 2);

            }
        }

        public void SettingUIByWeaponAbility(int slot, int abilityType)
        {
            // Only abilityType is kept, as the equipped-or-backpack choice; slot is not stored.
            m_weaponPos = abilityType;
        }
    }
}
