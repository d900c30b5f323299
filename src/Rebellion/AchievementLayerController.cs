/*
 * Wires the scene's star display and tooltip into AchievementManager, hides the tooltip, then
 * opens the achievement panel through its click handler, which also plays sound 9008.
 */
using Rebellion;
using UnityEngine;

namespace Rebellion
{
    public class AchievementLayerController : WindowBase
    {
        public GameObject AchievementPanel;
        public StarController StarController;
        public AchievementTips AchievementTips;

        void Start()
        {
            AchievementManager.Instance.Stars = StarController;
            AchievementTips.gameObject.SetActive(false);
            // Grid cells reach the tooltip only through the manager, so their tooltip handlers
            // depend on this assignment.
            AchievementManager.Instance.Tips = AchievementTips; 
            OnAchievementButtonClick();
        }

        public void OnAchievementButtonClick()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            AchievementPanel.SetActive(true);
        }
    }
}
