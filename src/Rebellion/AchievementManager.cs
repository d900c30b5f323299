/*
 * Lazily built singleton that loads the achievement table from an asset bundle and indexes the
 * definitions by Id. It answers status queries by comparing each definition with the player's
 * record from PlayerData. GetStatus is the core step: GetGroups and HasRewardToClaim call it for
 * each definition, either to sort achievements into buckets or to look for one whose reward can be
 * claimed. Subscribe passes a progress callback to PlayerData unless the record is already
 * enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public class AchievementManager
    {
        private static AchievementManager instance;
        private static object syncRoot = new object();
        private AchievementTips tips;
        private StarController stars;
        private PlayerData playerData;
        public AchievementTips Tips { get => tips; set => tips = value; }
        public StarController Stars { get => stars; set => stars = value; }
        public static string AchievementAssetName = "achievement";
        public static string AchievementTableName = "achievement";
        public static string ExchangeAssetName = "achievementExchange";
        public static AchievementManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Double-checked locking: the outer check skips the lock once the manager
                    // exists, and the inner check stops two threads that both saw null from each
                    // building one.
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AchievementManager();
                        }
                    }
                }
                return instance;
            }
        }
        private List<string> achievementTypes = new List<string>();
        private Dictionary<int, AchievementDef> achievements = new Dictionary<int, AchievementDef>();

        /// <summary>
        /// PlayerData must be registered with ModuleLocator and the asset must load before the
        /// first Instance access, and Dictionary.Add throws if two rows share an Id.
        /// </summary>
        protected AchievementManager()
        {
            playerData = ModuleLocator.Get<PlayerData>();
            AchievementDefArray modelArray = JsonUtility.FromJson<AchievementDefArray>(AssetBundleManager.LoadAsset<TextAsset>(AchievementAssetName, AchievementTableName).text);
            for (int i = 0; i < modelArray.Achievements.Length; i++)
            {
                achievements.Add(modelArray.Achievements[i].Id, modelArray.Achievements[i]);
            }
            // Records each distinct Type once, in the order the dictionary yields its values.
            foreach (AchievementDef item in achievements.Values)
            {
                if (!achievementTypes.Exists(type => type == item.Type))
                {
                    achievementTypes.Add(item.Type);
                    UnitHooks.CheckText(item.Type);
                }
            }
        }
        public void TryLoad(AchievementTrigger trigger, int count)
        {
            AchievementDef item = null;
            achievements.TryGetValue((int)trigger, out item);
        }
        /// <summary>
        /// Returns false without subscribing when the record is already enabled. Otherwise it wraps
        /// the callback so that a null callback is simply ignored.
        /// </summary>
        public bool Subscribe(int id, Action<int, int> callback)
        {
            if (playerData.GetOrCreateAchievement(id).IsEnabled)
            {
                return false;
            }
            playerData.ReceiveAchievement(id, delegate (int current, int total)
            {
                callback?.Invoke(current, total);
            });
            return true;
        }
        /// <summary>
        /// An enabled record means Complete. Otherwise, progress at or above the definition's Count
        /// is HasReceive (5 of 5 qualifies, while 4 of 5 gives NoReceive). The indexer throws
        /// KeyNotFoundException for an Id that is not in the table.
        /// </summary>
        public AchievementState GetStatus(int id)
        {
            DataRecord record = playerData.GetOrCreateAchievement(id);
            if (record.IsEnabled)
            {
                return AchievementState.Complete;
            }
            AchievementDef item = achievements[id];
            if (record.Count >= item.Count)
            {
                return AchievementState.HasReceive;
            }
            return AchievementState.NoReceive;
        }
        public AchievementDef GetDef(int id)
        {
            return achievements[id];
        }
        /// <summary>
        /// Keeps only the definitions with the given Style and sorts them into buckets by status.
        /// The result is always three groups, ordered HasReceive, Complete, NoReceive, even when
        /// some are empty. Items stay in dictionary order and are not sorted here.
        /// </summary>
        public AchievementGroup[] GetGroups(int style)
        {
            AchievementGroup received = new AchievementGroup(AchievementState.HasReceive);
            AchievementGroup notReceived = new AchievementGroup(AchievementState.NoReceive);
            AchievementGroup complete = new AchievementGroup(AchievementState.Complete);
            List<AchievementGroup> groups = new List<AchievementGroup>();
            foreach (var pair in achievements)
            {
                AchievementDef def = pair.Value;
                if (def.Style == style)
                {
                    switch (GetStatus(pair.Key))
                    {
                        case AchievementState.HasReceive:
                            received.TryAdd(def);
                            break;
                        case AchievementState.NoReceive:
                            notReceived.TryAdd(def);
                            break;
                        case AchievementState.Complete:
                            complete.TryAdd(def);
                            break;
                        default:
                            continue;
                    }
                }
            }
            groups.Add(received);
            groups.Add(complete);
            groups.Add(notReceived);
            return groups.ToArray();
        }
        /// <summary>
        /// Stops at the first definition whose status is HasReceive. It returns false when there is
        /// none, including when the table is empty.
        /// </summary>
        public bool HasRewardToClaim()
        {
            bool hasReward = false;
            foreach (var pair in achievements)
            {
                AchievementDef def = pair.Value;
                AchievementState state = GetStatus(pair.Key);
                if (state == AchievementState.HasReceive)
                {
                    hasReward = true;
                }
                if (hasReward)
                {
                    break;
                }
            }
            return hasReward;
        }
    }
}
