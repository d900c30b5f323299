/*
 * Makes a hero in the scene tappable and draggable, re-raising the child touch detector's click as
 * TapHeroEvent and the Pickable's pick-up as SwitchHeroEvent, each with this component and HeroId.
 * It also switches between the "Model" and "Model2" children depending on whether PlayerData
 * reports the hero's requirement met.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class SelectHero : MonoBehaviour
    {
        public System.Action<SelectHero, int> TapHeroEvent;
        public System.Action<SelectHero, int> SwitchHeroEvent;
        public int HeroId;
        public bool Flip;
        private Camera mainCamera;
        private bool isLeave;
        private GameObject m_myHero;
        private GameObject m_otherHero;

        private void Awake()
        {
            GetComponentInChildren<TouchColliderDetector>().Clicked += TapHero;
            GetComponentInChildren<Pickable>().PickedUpEvent += SwitchHero;
            // Flip is read here only, so changing it later does not re-flip the skeleton.
            GetComponentInChildren<Spine.Unity.SkeletonAnimation>().skeleton.FlipX = Flip;

            var modelTrans = transform.Find("Model");
            if (modelTrans != null)
            {
                m_myHero = modelTrans.gameObject;
            }
            modelTrans = transform.Find("Model2");
            if (modelTrans != null)
            {
                m_otherHero = modelTrans.gameObject;
            }

            UpdateHeroOpen();
        }

        /// <summary>
        /// 加载本地新的英雄存档数据
        /// </summary>
        public void UpdateHeroOpen()
        {
            // Without a "Model2" child nothing is toggled and the models stay as authored.
            if (m_otherHero != null)
            {
                var playerData = ModuleLocator.Get<PlayerData>();
                if (playerData.IsRequirementMet(HeroId))
                {
                    m_myHero.SetActive(true);
                    m_otherHero.SetActive(false);
                    return;
                }
                // 英雄没开启
                m_myHero.SetActive(false);
                m_otherHero.SetActive(true);
            }
        }

        public void TapHero()
        {
            // A disabled component ignores taps, while SwitchHero below has no such check.
            if (!enabled)
            {
                return;
            }

            isLeave = true;
            if (TapHeroEvent != null)
            {
                TapHeroEvent(this, HeroId);
            }
            Debug.Log($"touch hero");
        }

        public void SwitchHero(UnitController unit)
        {
            isLeave = true;
            if (SwitchHeroEvent != null)
            {
                SwitchHeroEvent(this, HeroId);
            }
            Debug.Log($"switch hero");
        }

        void OnDestroy()
        {
            TapHeroEvent = null;
        }
    }
}
