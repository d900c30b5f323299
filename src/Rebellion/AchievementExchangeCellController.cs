/*
 * Defines a MonoBehaviour whose only member is a static event carrying a GameObject, shared by all
 * instances.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// 英雄奖杯成就兑换cell
    /// </summary>
    public class AchievementExchangeCellController : MonoBehaviour
    {
        public static event Action<GameObject> CellSelected;
    }
}
