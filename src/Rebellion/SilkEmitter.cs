/*
 * Spawns pooled silk objects and hands them to SilkCmp, either stuck between two transforms or
 * fired with an impulse, returning the silk so callers can hook bullets or subscribe to Despawned.
 */
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 吐出丝
    /// </summary>
    public class SilkEmitter : MonoBehaviour
    {
        /// <summary>
        /// 丝持续时间
        /// </summary>
        public float SilkLife = 3.0f;

        [ParameterHint]
        public string SilkFilePath = "boss/Silk";
        private BossController bossController;

        public BossController Owner { set { bossController = value; } }

        /// <summary>
        /// 把丝粘到别的物体上
        /// </summary>
        /// <param name="transTo"></param>
        /// <param name="transFrom"></param>
        /// <param name="destroyDelay"></param>
        /// <returns></returns>
        public SilkCmp Stick(Transform transTo, Transform transFrom, float destroyDelay)
        {
            SilkCmp sk = AssetBundleManager.GetRecycledGameObject(SilkFilePath, true).GetComponent<SilkCmp>();
            // Owner is set before Stick because the silk's collision handler and Destroy read the
            // boss controller.
            sk.Owner = bossController;
            sk.Stick(transTo, transFrom, destroyDelay);
            return sk;
        }

        /// <summary>
        /// 发射丝浆到指定方向
        /// </summary>
        /// <param name="impulse"></param>
        /// <param name="destroyDelay"></param>
        /// <returns></returns>
        public SilkCmp Fire(Vector3 impulse, float destroyDelay)
        {
            SilkCmp sk = AssetBundleManager.GetRecycledGameObject(SilkFilePath, true).GetComponent<SilkCmp>();
            // The silk is moved to the emitter before Fire builds the rope, so the launch starts
            // from here.
            sk.transform.position = transform.position;
            sk.Owner = bossController;
            sk.Fire(impulse, destroyDelay);
            return sk;
        }
    }
}
