/*
 * Drives a trap that fires a timed laser. Awake caches the Spine model and, in play mode only,
 * looks up the bullet config by LaserId. Emit plays the emit animation and spawns a laser bullet
 * at the emission point, turned toward the given direction and given this emitter's Duration as
 * its lifetime. Accept only plays the animation and spawns nothing. Both start EmitRoutine, which
 * clears isEmitting and stops the animation after Duration seconds.
 */
using System.Collections;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Manages a laser.
    /// </summary>
    public class LaserEmitterCmp : TrapCmp
    {
        #region Fields

        //Fields
        public int LaserId;
        public int Damage = 2;
        //Animation clips
        public string PreEmitAnimation = "1";
        public string EmitAnimation = "2";
        public float Duration = 1f;

        private ModelSpineCmp model;
        private bool isEmitting;

        private BulletData bulletData;

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            model = GetComponent<ModelSpineCmp>();
            if (Application.isPlaying)
            {
                // The config lookup runs only while playing, and Emit reads bulletData, so Emit
                // needs an Awake that ran in play mode.
                bulletData = ConfigManager.Instance.GetBulletData(LaserId);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Emits the laser.
        /// </summary>
        /// <param name="direction"></param>
        public void Emit(Vector2 direction)
        {
            isEmitting = true;
            StartCoroutine(EmitRoutine());
            model.PlayAnimation(EmitAnimation, true, true);
            UnitController unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, LaserId, Team, EmissionPoint.position);
            unit.GetComponent<DeathComponent>().DestoryOnDeath = true; //alway destroy laser when destroyed
            unit.Owner = HitEffectKind.Passive;
            // The laser's LifeTimeCmp gets the same Duration that EmitRoutine waits, so the beam
            // and the emit animation end at roughly the same game time.
            unit.GetComponent<LifeTimeCmp>().Life = Duration;
            BulletCmp bc = unit.GetComponent<BulletCmp>();
            // Turns the direction into degrees about Z; for example (0,1) gives Atan2(1,0) = 90,
            // and (-1,0) gives 180.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            bc.transform.rotation = Quaternion.Euler(0, 0, angle);
            bc.Damage = Damage;
            // Starts the countdown with the Duration set above; StartLife does nothing if the
            // spawned unit is inactive.
            bc.StartLife();
        }

        /// <summary>
        /// Only accepts from another emitter.
        /// </summary>
        /// <param name="direction"></param>
        public void Accept(Vector2 direction)
        {
            isEmitting = true;
            StartCoroutine(EmitRoutine());
            model.PlayAnimation(EmitAnimation, true, true);
        }

        /// <summary>
        /// Lasts for a while before it's toggled off.
        /// </summary>
        /// <returns></returns>
        private IEnumerator EmitRoutine()
        {
            yield return new WaitForSeconds(Duration);
            isEmitting = false;
            model.StopAnimation();
        }

        #endregion
    }
}
