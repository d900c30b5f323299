/*
 * Manages one pooled silk rope built on a RopeBody, either stretched between two transforms by
 * Stick or launched by Fire with a pooled end object whose thrown distance sets the rope length.
 * Both entry points build the rope, pin its end particles, clear the one-shot slow flag and
 * schedule Destroy after the given delay. While the silk lives, a ParticleCollider registered
 * through SetStickTarget reports collisions to HandleStickTargetForCurse, which slows the owner's
 * player unit once and ties the touching particle to its model. LateUpdate drags hooked inactive
 * bullets along their particles, and Destroy tears everything down, lifts the slow and raises
 * Despawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Unity.Mathematics;
using PositionBasedDynamics;
using PositionBasedDynamics.Bodies;
using PositionBasedDynamics.Collisions;
using Promises;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 史莱姆的丝摆放
    /// </summary>
    public class SilkCmp : MonoBehaviour
    {
        [ParameterHint]
        public string SilkEndFilePath = "boss/SilkEnd";

        /// <summary>
        /// Pairs a bullet with the rope particle whose position it copies every LateUpdate until
        /// the bullet becomes active.
        /// </summary>
        public class HookedBullet
        {
            public BulletCmp bullet;
            public int particleIndex;
        }

        public int ParticleCount { get { return ropeBody.ParticleCount; } }

        private BossController bossController;
        public BossController Owner { set { bossController = value; } }

        private RopeBody ropeBody;

        private GameObject endGo;

        /// <summary>
        /// Set by the first qualifying collision so later collisions of the same silk are ignored;
        /// Stick and Fire clear it when a recycled silk is reused.
        /// </summary>
        private bool isCurseTarget;

        private Unit2 creator;

        public event Action<SilkCmp> Despawned;

        void Awake()
        {
            ropeBody = GetComponent<RopeBody>();
            // The same caster instance is passed when adding the slow modifier and when removing
            // it by name and caster in Destroy.
            creator = new Unit2(0, UnitKind2.BossOrgan, UnitKind.Creep);
        }

        public Vector3 ParticlePosition(int index)
        {
            return ropeBody.ParticlePosition(index).ToVector3();
        }

        private List<HookedBullet> chaceBullets = new List<HookedBullet>();
        private void LateUpdate()
        {
            if (chaceBullets.Count == 0)
            {
                return;
            }
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = chaceBullets.Count - 1; i > -1; i--)
            {
                var _item = chaceBullets[i];
                // A bullet that turns active is released from the list; an inactive one is snapped
                // to its particle each frame.
                if (_item.bullet.Controller.Data.IsActive)
                {
                    chaceBullets.RemoveAt(i);
                }
                else
                {
                    _item.bullet.transform.position = ropeBody.ParticlePosition(_item.particleIndex).ToVector3();
                }
            }
        }

        /// <summary>
        /// 把丝粘在两个物体之间
        /// </summary>
        /// <param name="transTo"></param>
        /// <param name="transFrom"></param>
        /// <param name="destroyDelay"></param>
        public void Stick(Transform transTo, Transform transFrom, float destroyDelay)
        {
            // Anchors the rope at transTo and turns it about z toward transFrom; e.g. transTo at
            // (0,0) and transFrom at (3,4) give length 5 and rotation atan2(4,3) ≈ 53.13 degrees.
            transform.position = transTo.position;
            Vector3 dir = transFrom.position - transTo.position;
            float length = dir.magnitude;
            float rotation_z = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, 0, rotation_z);

            ropeBody.Length = length;

            ropeBody.Init();
            ropeBody.Twining();
            ropeBody.InitRender();

            // Pins the first particle to transTo and the last to transFrom, so the rope spans both
            // objects.
            ropeBody.MarkAsTransform(transTo, 0);
            ropeBody.MarkAsTransform(transFrom, ropeBody.ParticleCount - 1);

            // Passing Destroy as an Action selects this class's parameterless method, not Unity's
            // static Object.Destroy overloads.
            StartCoroutine(DelayDestroy(destroyDelay, Destroy));
            isCurseTarget = false;
        }

        /// <summary>
        /// 移除标记
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="index"></param>
        public void RemoveTransformMark(Transform trans, int index = -1)
        {
            ropeBody.RemoveTransformMark(trans, index);
        }

        /// <summary>
        /// 发射丝浆到指定方向
        /// </summary>
        /// <param name="impulse"></param>
        /// <param name="destroyDelay"></param>
        public IPromise2 Fire(Vector3 impulse, float destroyDelay)
        {
            Promise promise = new Promise();
            endGo = AssetBundleManager.GetRecycledGameObject(SilkEndFilePath, true);
            Rigidbody endRigi = endGo.GetComponent<Rigidbody>();

            // Treats z as vertical: velocity is impulse over mass, time is the rise-and-fall time
            // 2|vz|/g, and length is the horizontal range; e.g. impulse (2,0,4.9), mass 1 and g
            // 9.8 give time 1, range 2 and a rope length of 2.5 after the 0.5 extra.
            Vector3 velocity = impulse / endRigi.mass;
            float gravity = Physics.gravity.magnitude;
            float time = 2f * Mathf.Abs(velocity.z / gravity);
            Vector3 horizontalVelocity = velocity;
            horizontalVelocity.z = 0;

            float length = horizontalVelocity.magnitude * time;

            ropeBody.Length = length + 0.5f;

            ropeBody.Init();
            ropeBody.Twining();
            ropeBody.InitRender();

            // The end object is placed on the last particle before being pinned to it.
            endGo.transform.position = ropeBody.ParticlePosition(ropeBody.ParticleCount - 1).ToVector3();

            ropeBody.MarkAsTransform(endGo.transform, ropeBody.ParticleCount - 1);

            // DelayDestroy serves here as a generic delayed call: the impulse is applied 0.05 s
            // after setup and only then is the promise resolved; if Destroy runs first,
            // StopAllCoroutines cancels both.
            StartCoroutine(DelayDestroy(0.05f, delegate ()
            {
                endRigi.AddForce(impulse, ForceMode.Impulse);
                promise.Resolve();
            }));

            StartCoroutine(DelayDestroy(destroyDelay, Destroy));
            isCurseTarget = false;
            return promise;
        }

        /// <summary>
        /// 设置要缠绕的目标
        /// </summary>
        public void SetStickTarget(ParticleCollider particleCollider)
        {
            particleCollider.Collided += HandleStickTargetForCurse;
        }

        /// <summary>
        /// 移除要缠绕的目标
        /// </summary>
        public void RemoveStickTarget(ParticleCollider particleCollider)
        {
            particleCollider.Collided -= HandleStickTargetForCurse;
        }

        private void HandleStickTargetForCurse(Body body0, int particle0, Body body1, int particle1)
        {
            if (isCurseTarget)
            {
                return;
            }
            UnitController unitController = bossController.PlayerUnit;
            if (unitController == null)
            {
                return;
            }
            // Only collisions whose second body is this rope count.
            if (!ReferenceEquals(body1, ropeBody.Body))
            {
                return;
            }

            isCurseTarget = true;
            int value = 80;

            ModelCmp model = unitController.GetComponent<ModelCmp>();
            UnitModifierCmp modifier = unitController.GetComponent<UnitModifierCmp>();

            // Adds a MovementSpeed Percent modifier with value 80 under the name Destroy later
            // removes.
            Ability2 mod = new Ability2(creator, unitController.Data, "spider_silk_speed_slow");
            mod.SetProperty(StatType.MovementSpeed, AbilityOperation.Percent, value.ToString());
            modifier.AddModifier(mod);

            // Ties the touching rope particle to the player's model at its body collider's offset,
            // so that point of the silk follows the player.
            body1.AttachToTransform(model.transform, particle1, ((Vector3)model.BodyCollider.offset).ToVector3d());
        }

        /// <summary>
        /// 销毁时移除所有注册的事件
        /// </summary>
        public void ClearDeathEvent()
        {
            // With subscribers dropped, a later Destroy notifies no earlier listener.
            Despawned = null;
        }

        /// <summary>
        /// 勾住一颗子弹
        /// </summary>
        /// <param name="bullet"></param>
        /// <param name="index"></param>
        public void HookBullet(BulletCmp bullet, int index)
        {
            chaceBullets.Add(new HookedBullet { bullet = bullet, particleIndex = index });
        }

        private void Destroy()
        {
            // Stopping coroutines first cancels any delayed call still waiting, such as Fire's
            // impulse.
            StopAllCoroutines();

            ropeBody.Clear();

            if (endGo)
            {
                // Both objects return to the pool after 0.1 s; endGo is nulled so a reused silk
                // does not despawn it again.
                TrashMan.despawnAfterDelay(endGo, 0.1f);
                endGo = null;
            }
            TrashMan.despawnAfterDelay(gameObject, 0.1f);
            UnitController unitController = bossController.PlayerUnit;
            if (unitController != null)
            {
                unitController.GetComponent<UnitModifierCmp>().RemoveModifierByNameAndCaster("spider_silk_speed_slow", creator);
            }
            if (Despawned != null)
            {
                // Listeners run before the event is cleared, so one Destroy notifies each
                // subscriber once.
                Despawned(this);
            }
            Despawned = null;
        }

        private IEnumerator DelayDestroy(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}
