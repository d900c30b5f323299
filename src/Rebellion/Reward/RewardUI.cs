/*
 * Offers a player a choice of rewards, each an entry whose Apply delegate carries out the effect
 * and returns a promise. RewardActions holds those effects. Some change hero health, ammo, gold or
 * soul currency, and others only log their description. RewardUI builds the seven entries in
 * Awake, hides itself in Start and shows again on GameController's RewardShown event. Selection
 * takes two taps: the first tap on a slot shows its description, and a second tap on the same slot
 * applies the reward and hides the panel once its promise is done.
 */
using Rebellion.Util;
using Promises;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.Reward
{
    public struct RewardEntry
    {
        public string Title;
        public string Description;
        /// <summary>
        /// Receives the panel and this entry, and returns a promise that Reward waits on before
        /// hiding the panel.
        /// </summary>
        public RewardAction Apply;
        public RewardEntry(string title, string description, RewardAction apply)
        {
            Title = title;
            Description = description;
            Apply = apply;
        }
    }

    public static class RewardActions
    {
        public static IPromise2 HealPlayer(RewardUI rui, RewardEntry info)
        {
            // Each action here resolves its promise before returning.
            Promise p = new Promise();
            GameController.Instance.HeroEntity.GetSceneComponent<HealthCmp>().Heal(2, true);
            p.Resolve();
            return p;
        }

        public static IPromise2 RefillAmmo(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();
            HeroCmp hero = GameController.Instance.HeroEntity.GetSceneComponent<HeroCmp>();
            hero.GetAmmo(0.5f);
            hero.BackWeaponGetAmmo(5);
            p.Resolve();
            return p;
        }

        public static IPromise2 ChangeWeaponSkill(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();
            Debug.Log(info.Description);
            p.Resolve();
            return p;
        }

        public static IPromise2 IncreaseRareDropChance(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();
            Debug.Log(info.Description);
            p.Resolve();
            return p;
        }

        public static IPromise2 AddGold(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();
            GoldCmp goldCmp = GameController.Instance.HeroEntity.GetSceneComponent<GoldCmp>();
            // The gold statistics are updated after the gold is added, so MaximumGold is compared
            // against the new total.
            goldCmp.GetGold(100);
            GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
            gameStatistics.IncrementStat(StatType2.TotalGold, 1);
            gameStatistics.SetMaximumStat(StatType2.MaximumGold, goldCmp.CurrentGold());
            p.Resolve();
            return p;
        }

        public static IPromise2 BoostSoulGain(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();

            HundredBaseStat soulStat = GameController.Instance.HeroEntity.FindComponent<HundredBaseStat>();
            // Example: a roll of 200 with a soul stat of 150 gives (int)(200 × 1.5) = 300 and adds
            // (int)(300 × 0.05) = 15 currency. A base of 19 or less adds 0, because both casts
            // truncate.
            int baseValue = (int)(ConfigManager.Instance.Souls.RollSoul(MapSystem.Instance2.ChapterIndex) * (soulStat.Value / 100f));
            PlayerProfile.Instance.Currency += (int)(baseValue * 0.05f);
            // The profile is saved right away, so the currency is persisted when the reward is
            // applied.
            PlayerProfile.Instance.Save();

            p.Resolve();
            return p;
        }

        public static IPromise2 UnlockWeaponBlueprint(RewardUI rui, RewardEntry info)
        {
            Promise p = new Promise();
            Debug.Log(info.Description);
            p.Resolve();
            return p;
        }
    }

    public class RewardUI : MonoBehaviour
    {
        /// <summary>
        /// List index is the creation order in Awake, 0 to 6. Slots reach an entry through
        /// _rewardIndexArray.
        /// </summary>
        public List<RewardEntry> _rewards = new List<RewardEntry>();
        /// <summary>
        /// Maps slot 0 to 2 to an index in _rewards.
        /// </summary>
        private int[] _rewardIndexArray;
        private Text _descriptionText;
        /// <summary>
        /// -1 means no slot is selected, so the next tap on any slot only selects it.
        /// </summary>
        private int _selectedIndex = -1;

        private void Awake()
        {
            _descriptionText = GetComponentInChildren<Text>();

            RewardEntry info = new RewardEntry("", "补充2点血", new RewardAction(RewardActions.HealPlayer));
            _rewards.Add(info);
            info = new RewardEntry("", "所有枪补充50%子弹", new RewardAction(RewardActions.RefillAmmo));
            _rewards.Add(info);
            info = new RewardEntry("", "更换一个武器技能 ", new RewardAction(RewardActions.ChangeWeaponSkill));
            _rewards.Add(info);
            info = new RewardEntry("", "增加珍稀物品出现几率", new RewardAction(RewardActions.IncreaseRareDropChance));
            _rewards.Add(info);
            info = new RewardEntry("", "金钱+100", new RewardAction(RewardActions.AddGold));
            _rewards.Add(info);
            info = new RewardEntry("", "增加获得灵魂量5%", new RewardAction(RewardActions.BoostSoulGain));
            _rewards.Add(info);
            info = new RewardEntry("", "武器图纸", new RewardAction(RewardActions.UnlockWeaponBlueprint));
            _rewards.Add(info);
        }

        private void Start()
        {
            // The handler is added before the panel deactivates itself, so it stays subscribed
            // while hidden.
            GameController.Instance.RewardShown += OnRewardShown;
            gameObject.SetActive(false);
        }

        private void OnRewardShown()
        {
            gameObject.SetActive(true);
            // Shows slot 0's description, then resets the selection, so the first real tap on slot
            // 0 still only selects it.
            Reward(0);
            _selectedIndex = -1;
        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Reward1()
        {
            Reward(0);
        }

        public void Reward2()
        {
            Reward(1);
        }

        public void Reward3()
        {
            Reward(2);
        }

        /// <summary>
        /// Example: tapping slot 1 with _selectedIndex at -1 shows its description. Tapping slot 1
        /// again applies its entry.
        /// </summary>
        public void Reward(int index)
        {
            if (_selectedIndex == index)
            {
                RewardEntry info = _rewards[_rewardIndexArray[index]];
                // The selection is not reset here. The next OnRewardShown resets it.
                info.Apply(this, info).Done(() =>
                {
                    Complete();
                });
            }
            else
            {
                _selectedIndex = index;
                _descriptionText.text = _rewards[_rewardIndexArray[index]].Description;
            }
        }

        private void Complete()
        {
            Hide();
        }
    }
}
