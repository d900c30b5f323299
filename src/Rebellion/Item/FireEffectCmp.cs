/*
 * Shows muzzle effects for a FireCmp at its effect point: fog left in world space, a light
 * parented to the point, and one ejected shell particle. An empty effect name skips that effect.
 * The shell emitter is created on first use and reused for every later shot.
 */
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.Item
{
    [RequireComponent(typeof(GunCmp))]
    public sealed class FireEffectCmp : MonoBehaviour
    {
        [ParameterHint]
        public string FogEffect;

        [ParameterHint]
        public string LightEffect;

        [ParameterHint]
        public string ShellEffect;

        ExplodeParticleEffect _explodeEffect;

        FireCmp _fireCmp;

        void Awake()
        {
            _fireCmp = GetComponent<FireCmp>();
        }

        /// <summary>
        /// Both effects come from the recycled object pool, play once and are destroyed on
        /// completion. Only the light is parented, so it follows the gun while the fog stays where
        /// it was fired.
        /// </summary>
        public void Show()
        {
            var t = _fireCmp.Effectpoint;
            if (!string.IsNullOrEmpty(FogEffect))
            {
                var effectObject = AssetBundleManager.GetRecycledGameObject(FogEffect, true);
                effectObject.transform.SetPositionAndRotation(t.transform.position, t.transform.rotation);

                var effect = effectObject.GetComponent<BaseEffect>();
                effect.Recycled = true;
                effect.AutoPlay = false;
                effect.AutoStop = true;
                effect.DestroyOnComplete = true;
                effect.Play(false, -1f);
            }

            if (!string.IsNullOrEmpty(LightEffect))
            {
                var effectObject = AssetBundleManager.GetRecycledGameObject(LightEffect, true);
                effectObject.transform.SetParent(t.transform);
                effectObject.transform.SetPositionAndRotation(t.transform.position, t.transform.rotation);

                var effect = effectObject.GetComponent<BaseEffect>();
                effect.Recycled = true;
                effect.AutoPlay = false;
                effect.AutoStop = true;
                effect.DestroyOnComplete = true;
                effect.Play(false, -1f);
            }
            CreateShellEffect();
        }

        void CreateShellEffect()
        {
            if (string.IsNullOrEmpty(ShellEffect))
                return;

            // Created once and placed under the map, so ejected shells stay in the world while the
            // weapon moves.
            if (!_explodeEffect)
            {
                _explodeEffect = AssetBundleManager.GetRecycledGameObject(ShellEffect, true).GetComponent<ExplodeParticleEffect>();
                _explodeEffect.transform.parent = MapSystem.Instance2.MapParent.transform;
                _explodeEffect.StartWithData(0);
            }

            Vector3 pos = transform.position;
            pos.z = -.5f;
            _explodeEffect.transform.position = pos;
            _explodeEffect.gameObject.SetActive(true);
            // Raising the cap by one lets the new shell emit alongside the shells still alive.
            _explodeEffect.SetMaxParticleCount(_explodeEffect.GetCurrentParticleCount() + 1);

            Transform dir = _fireCmp.Effectpoint;
            // Random push backwards along the effect point's right axis and downwards along its up
            // axis, plus a fixed 15 units towards negative z.
            Vector3 fireDir = dir.right * Random.Range(-4, -6) +
                             dir.up * Random.Range(-3, -5) +
                             Vector3.back * 15;

            // The emitter's up axis is turned to this direction before it emits one particle.
            _explodeEffect.transform.rotation = Quaternion.FromToRotation(Vector3.up, fireDir);
            _explodeEffect.Emit(1);

            _explodeEffect.Died += OnAllShellCompleted;
        }

        /// <summary>
        /// Hides the shared emitter when its Died event fires.
        /// </summary>
        void OnAllShellCompleted()
        {
            _explodeEffect.gameObject.SetActive(false);
        }
    }
}
