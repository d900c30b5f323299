/*
 * Keeps the achievement screen's two loop-scroll lists and its currency labels in step with
 * achievement state. Start finds the Soul and Gold icons and texts under the parent object, shows
 * the player's diamond and gold counts, subscribes to two achievement events, and runs the refresh
 * once directly. Each refresh counts the items in group 0 and group 1 of AchievementManager, sets
 * each list's totalCount to its sum, and refills that list from the first row. It then tells
 * BasementController whether any reward can be claimed. The currency labels are written only in
 * Start, not on refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion {
    public class AchievementViewController : MonoBehaviour {

        public UnityEngine.UI.LoopScrollRect leftScroll;
        public UnityEngine.UI.LoopScrollRect rightScroll;
        protected List<AchievementDef> achievements;

        public UnityEngine.UI.Image diamondIcon;
        public UnityEngine.UI.Text diamondText;
        public UnityEngine.UI.Image goldIcon;
        public UnityEngine.UI.Text goldText;

        /// <summary>
        /// Set in Start and cleared in OnDestroy, so it is null before Start runs and after this
        /// object is destroyed.
        /// </summary>
        public static AchievementViewController Instance;

        protected int visibleCellCount = 6;

        // Use this for initialization
        void Start() {
            Instance = this;

            // Both events are reached through their types, so they are static; OnDestroy must
            // remove these handlers or the events keep calling into a destroyed object.
            AchievementCellController.OnAchievementReceived += OnAchieveComplete;
            AchievementGridController.AchievementUnlocked += OnAchieveComplete;
            Transform parent = this.transform.parent;

            // The paths are relative to the parent, so this object must sit beside "Soul" and
            // "Gold" siblings; a missing path makes Find return null and the GetComponent call
            // throw.
            diamondIcon = parent.Find("Soul/Image").GetComponent<UnityEngine.UI.Image>();
            diamondText = parent.Find("Soul/Text").GetComponent<UnityEngine.UI.Text>();
            goldIcon = parent.Find("Gold/Image").GetComponent<UnityEngine.UI.Image>();
            goldText = parent.Find("Gold/Text").GetComponent<UnityEngine.UI.Text>();
            var player = ModuleLocator.Get<PlayerData>();
            diamondText.text = player.Diamond.ToString();
            goldText.text = player.Gold.ToString();

            // The handler ignores its GameObject argument, so null is enough to fill both lists
            // the first time.
            OnAchieveComplete(null);
        }


        void OnDestroy() {
            Instance = null;
            AchievementCellController.OnAchievementReceived -= OnAchieveComplete;
            AchievementGridController.AchievementUnlocked -= OnAchieveComplete;
        }

        void OnAchieveComplete(GameObject go) {
            var leftConfigList = AchievementManager.Instance.GetGroups(0);
            var numLeft = 0;
            for (int i = 0; i < leftConfigList.Length; i++) {
                var tmpConfig = leftConfigList[i];
                var count = tmpConfig.Items.Count;
                numLeft += count;
            }
            // The row count is the total of Items.Count over all groups; for example, groups with
            // 3 and 4 items give 7 rows, and RefillCells(0) rebuilds the list from row 0.
            leftScroll.totalCount = numLeft;
            leftScroll.RefillCells(0);

            var rightConfigList = AchievementManager.Instance.GetGroups(1);
            var numRight = 0;
            for (int i = 0; i < rightConfigList.Length; i++) {
                var tmpConfig = rightConfigList[i];
                var count = tmpConfig.Items.Count;
                numRight += count;
            }
            rightScroll.totalCount = numRight;
            rightScroll.RefillCells(0);

            var hasRewardToClaim =
                AchievementManager.Instance.HasRewardToClaim();
            // Runs after both lists are refilled, so the notification state matches the lists just
            // shown.
            BasementController.Instance.UpdatePropNotification(
                PropType.Achievement, hasRewardToClaim, true);
        }
    }
}
