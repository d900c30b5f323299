/*
 * Turns one attack into a burst of Times shots, each followed by a wait of Interval seconds and,
 * when the gun has an owner, a gun shake and recoil that double on a critical roll.
 */
using System.Collections;
using UnityEngine;

namespace Rebellion.Item
{
    public sealed class ConsecutiveGunCmp : GunCmp
    {
        public int Times = 3;
        public float Interval = 0.5f;

        private WaitForSeconds _interval;
        private int _leftTimes;

        protected override void Awake()
        {
            base.Awake();
            // Built once here, so changing Interval after Awake does not change the burst spacing.
            _interval = new WaitForSeconds(Interval);
        }

        public override void OnAttack()
        {
            // The counter is shared; calling OnAttack during a burst resets it and starts another
            // routine that decrements it too.
            _leftTimes = Times;
            StartCoroutine(BulletRoutine());
        }

        IEnumerator BulletRoutine()
        {
            while (_leftTimes > 0)
            {
                fireCmp.Fire();
                _leftTimes--;
                yield return _interval;
                if (GunProfile.Owner != null)
                {
                    float critScale = 1f;
                    CritCmp crit = GunProfile.Owner.GetSceneComponent<CritCmp>();
                    if (crit && crit.IsCritical(false))
                    {
                        critScale = 2.0f;
                    }
                    ModelSpineCmp modelSpine = GunProfile.Owner.GetSceneComponent<ModelSpineCmp>();                    
                    AttackSpeedStat attackSpeed = GunProfile.Owner.FindComponent<AttackSpeedStat>();
                    modelSpine.StopShakeGun();
                    // Shake and recoil last 70% of the attack interval divided by attack speed,
                    // e.g. a 1 s interval at speed 2 gives 0.35 s.
                    modelSpine.ShakeGun(GunProfile.GunData.ShakeAngle * critScale, GunProfile.AttackInterval / attackSpeed.Value*0.7f);
                    modelSpine.RecoilGun(GunProfile.GunData.RecoilGun * critScale, GunProfile.AttackInterval / attackSpeed.Value * 0.7f);
                }
            }
        }
    }
}
