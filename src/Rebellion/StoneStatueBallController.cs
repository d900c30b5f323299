/*
 * Boss organ with no abilities of its own. It stays hidden until RotateShoot, which shows it,
 * spins its skin while firing danmaku, then moves it back to where it started and hides it again.
 */
using DG.Tweening;
using UnityEngine;
using Rebellion.Danmaku;
using Promises;

namespace Rebellion
{
    public class StoneStatueBallController : AvoidAttackBossOrganController
    {
        float radius;
        Vector3 colliderOffset;//碰撞器的中心
        public float Radius
        {
            get => radius;
            set { radius = value; }
        }//碰撞器的半径

        public Vector2 ColliderCenter
        {
            get
            {
                // World position of the CircleCollider2D center. It is only valid after Start has
                // cached the offset.
                return transform.position + colliderOffset;
            }
        }
        StoneStatueController statue;
        public override BossController Boss
        {
            get => this.statue;
            set { this.statue = value as StoneStatueController; }
        }//所属的BOSS
        public override int AbilityCount()
        {
            return 0;
        }
        Vector3 initialPosition;//初始位置

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Caches collider data, the start position and child transforms, then hides the organ.
        /// ActiveSelf and RotateShoot rely on these being set.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            var collider = GetComponent<CircleCollider2D>();
            Radius = collider.radius;
            colliderOffset = collider.offset;
            initialPosition = transform.position;
            DamageSource = new DamageInfo(3, 0, false, DamageKind.Normal, true);
            skin = transform.Find("Skin");
            shadow = transform.Find("Shadow");

            danmaku = GetComponent<DanmakuCmp>();

            ActiveSelf(false);
        }

        Transform skin;
        Transform shadow;
        //激活自身(显示模型)类型

        DanmakuCmp danmaku;
        /// <summary>
        /// Shows or hides only the Skin and Shadow children. The object itself stays active.
        /// </summary>
        public void ActiveSelf(bool active)
        {
            skin.gameObject.SetActive(active);
            shadow.gameObject.SetActive(active);
        }

        /// <summary>
        /// 攻击动作：旋转发射子弹
        /// </summary>
        /// <returns>The shoot.</returns>
        public IPromise2 RotateShoot()
        {
            Debug.Log("旋转发射子弹！");
            Promise promise = new Promise();
            float rotateTime = 3;
            // At half health or less, the spin lasts 5 seconds instead of 3. For example, at 50 of
            // 100 it takes 5 seconds.
            if (Boss.Stats.Current <= Boss.Stats.Max / 2)
            {
                rotateTime = 5;
            }
            // 2400 degrees is 6⅔ turns at constant speed. The instance-id tag lets OnOrganDeath
            // kill this tween.
            skin.DORotate(skin.rotation.eulerAngles + new Vector3(0.0f, 0.0f, 2400.0f), rotateTime, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetId(GetInstanceID()).onComplete = delegate
           {
               Boss.Organ(0);
               transform.position = initialPosition;
               danmaku.StopAll();
               ActiveSelf(false);
               promise.Resolve();
           };
            danmaku.PlayAll();
            return promise;
        }

        protected override void OnOrganDeath(Unit2 killer)
        {
            // Killing the tween by id stops it before its completion callback, so the reset and
            // promise resolution in RotateShoot do not run.
            DOTween.Kill(GetInstanceID());
            danmaku.StopAll();
            StopAllCoroutines();
            ActiveSelf(false);
        }
    }
}
