/*
 * Animates a horizontal progress bar for passed levels and reports the bar's position to
 * listeners. Start measures the "Image" child once to get its world-space width and left edge.
 * SetPassedLevel then tweens a fill length, in design units, up to a target built from the boss
 * and level counts. Each tween step turns that length into a fill fraction of TOTAL_WIDTH and a
 * world-space x for an indicator, and raises LevelPassed(false, fill, x). When the tween ends,
 * LevelPassed(true, 0, 0) fires. Start must have run before SetPassedLevel, because the setter
 * depends on the measured width and left edge.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using Rebellion;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// 游戏进度动画
    /// </summary>
    public class GameProgressUI : MonoBehaviour
    {
        private const float INDICATOR_XPOS_START = 18.0f;
        private const float INDICATOR_XPOS_END = 42f;
        private const float INDICATOR_XPOS_LEAST = 17.9f;
        /// <summary>
        /// 这是由设计给的，水平总长度
        /// </summary>
        private const float TOTAL_WIDTH = 834f;

        // --------------------------- public --------------------------- //
        public event Action<bool, float, float> LevelPassed;

        // --------------------------- private --------------------------- //
        private Image m_chasedbar;
        private float m_barWidthMax;
        private float m_posXStart;
        private float m_curChasedbarEndPos;


        #region 属性

        public float CurrentX
        {
            get { return m_curChasedbarEndPos; }
        }

        #endregion

        void Start()
        {
            m_chasedbar = transform.Find("Image").GetComponent<Image>();

            var worldCorners = new Vector3[4];
            //使用Image的RectTransform.WordCorner 得到父容器的宽度和锚点的x轴坐标
            (m_chasedbar.transform as RectTransform).GetWorldCorners(worldCorners);
            // Corner 0 is bottom-left and corner 3 is bottom-right, so this width is in world
            // units. The setter maps design units onto it by multiplying by m_barWidthMax /
            // TOTAL_WIDTH.
            m_barWidthMax = worldCorners[3].x - worldCorners[0].x;
            m_posXStart = worldCorners[0].x;
            m_curChasedbarEndPos = m_posXStart;
        }


        /// <summary>
        /// 根据参数显示过关展示动画
        /// </summary>
        public float SetPassedLevel(int bossNum, int remainLevelNum)
        {
            // Both counts are reduced by one before use. For example, bossNum = 2 and
            // remainLevelNum = 3 give a target of 35.9 + 1 * 203.5 + 2 * 35.9 = 311.2 design
            // units, while passing 1 and 1 gives only the base 35.9.
            bossNum -= 1;
            remainLevelNum -= 1;
            //基础长度
            float totalAmount = 35.9f;
            //加上boss的长度
            totalAmount += bossNum * 203.5f;
            //加上剩余关卡长度
            totalAmount += remainLevelNum * 35.9f;
            float barStart = 35.9f;
            DOSetter<float> setter = (
                (float t) =>
                {
                    barStart = t;
                    //t 是填充长度
                    float fillPercent = barStart / TOTAL_WIDTH;
                    m_chasedbar.fillAmount = fillPercent;

                    
                    //根据是否有boss得到起始点
                    float startPoint;
                    // remainLevelNum has already been decremented here, so this branch runs only
                    // when two or more levels were passed in. The boss branch applies only when
                    // there are no extra levels and at least two bosses.
                    if (remainLevelNum != 0)
                    {
                        //有层
                        startPoint = this.m_posXStart + this.m_barWidthMax * (t - 9f-INDICATOR_XPOS_LEAST) / TOTAL_WIDTH;
                    }
                    else if(bossNum > 0)
                    {
                        //有boss
                        startPoint = this.m_posXStart + this.m_barWidthMax * (t - INDICATOR_XPOS_LEAST-21f) / TOTAL_WIDTH;
                    }
                    else
                    {
                        //全没有
                        startPoint = this.m_posXStart + this.m_barWidthMax * INDICATOR_XPOS_START * 0.5f / TOTAL_WIDTH;
                    }
                    
                    
                    LevelPassed?.Invoke(false, fillPercent, startPoint);
                }
            );
            // Calling the setter with 0 sets barStart to 0 and empties the bar, so the tween's
            // getter starts from 0, not from 35.9.
            setter(0f);
            // The duration is two seconds per full TOTAL_WIDTH. For example, a target of 311.2
            // gives about 0.75 s, and the method returns that value so the caller can wait for it.
            float Duration = (2 * totalAmount / TOTAL_WIDTH);
            // SetUpdate(true) runs the tween on unscaled time, so the bar still animates while
            // Time.timeScale is zero.
            DOTween.To(() => barStart, setter, totalAmount, Duration)
                .OnComplete(
                    () =>
                    {
                        LevelPassed?.Invoke(true, 0, 0);
                    }
                )
                .SetUpdate(true);
            return Duration;
        }
    }
}
