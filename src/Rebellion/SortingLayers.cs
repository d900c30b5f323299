using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 排序图层
    /// </summary>
    public static class SortingLayers
    {
        /// <summary>
        /// 黑幕 背景
        /// </summary>
        public static int EffectLayerId = SortingLayer.NameToID("Effect");

        /// <summary>
        /// 单位 UI
        /// </summary>
        public static int DefaultLayerId = SortingLayer.NameToID("Default");

        /// <summary>
        /// 场景
        /// </summary>
        public static int GroundLayerId = SortingLayer.NameToID("AGround");

        /// <summary>
        /// 相机
        /// </summary>
        public static int CameraLayerId = SortingLayer.NameToID("Camera");
    }
}
