/*
 * Cycles which boss entry of one chapter is flagged for testing each time the attached Pickable is
 * picked up, and shows the chapter and selected index on a TextMesh. The selected index runs from
 * -1, which flags no entry, up to the last index of the chapter's BossConfig array, and then wraps
 * back to -1. Each step rewrites the test flag on every entry, so at most one entry is set.
 */
using UnityEngine;

namespace Rebellion
{
    public class BossSelect : MonoBehaviour
    {
        public int Upper = 1;

        public int Lower = 0;

        public TextMesh Text;

        [HideInInspector]
        public int Boss = 0;

        private Pickable pickable;

        private void Awake()
        {
            pickable = GetComponent<Pickable>();
            pickable.PickedUpEvent += OnColiderUnitPlayer;
        }

        private void OnEnable()
        {
            // Enabling resets the selection to -1, which matches no index, so the loop below
            // clears every test flag.
            Boss = -1;
            Text.text = Upper + "-" + Lower + "\n" + Boss.ToString();//设置文本
            var configs = MapSystem.Instance2.GetChapterConfigs(GameController.Instance.GameMode);          
            for (int i = 0; i < configs[Upper][Lower].BossConfig.Length; i++)
            {
                if (i == Boss)
                {
                    configs[Upper][Lower].BossConfig[i].test = true;
                }
                else
                {
                    configs[Upper][Lower].BossConfig[i].test = false;
                }
            }
        }

        private void OnColiderUnitPlayer(UnitController obj)
        {
            var configs = MapSystem.Instance2.GetChapterConfigs(GameController.Instance.GameMode);
            Boss++;
            // Example: with three entries, Boss goes 0, 1, 2; then 3 fails this check and becomes
            // -1, which clears all flags.
            if (Boss >= configs[Upper][Lower].BossConfig.Length)
            {
                Boss = -1;
            }
            for (int i = 0; i < configs[Upper][Lower].BossConfig.Length; i++)
            {
                if (i == Boss)
                {
                    configs[Upper][Lower].BossConfig[i].test = true;
                }
                else
                {
                    configs[Upper][Lower].BossConfig[i].test = false;
                }
            }

            Text.text = Upper + "-" + Lower + "\n" + Boss.ToString();//设置文本
        }
    }
}
