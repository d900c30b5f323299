/*
 * Variant shield whose visual is a child object named "sd" that is switched on and off instead of
 * faded. Equip, Unequip and the immunity flags work as in Shield. With AlwaysShow set, Equip shows
 * the visual for showTime seconds and then hides it, and hits no longer flash it. ShowShield
 * resolves its promise after a DOTween delayed call tagged with the instance ID. A new show or
 * hide kills that call.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using Rebellion.Item;
using Promises;

namespace Rebellion
{
    public class Shield2 : MonoBehaviour
    {  
        private GameObject m_Renderer;
        private Unit2 m_Unit;
        private Collider2D m_Collider;
        private bool AlwaysShow = false;

        void Awake()
        {
            // If there is no child named "sd", Find returns null and reading gameObject throws.
            m_Renderer = transform.Find("sd").gameObject;
            m_Collider = GetComponent<Collider2D>();
            m_Collider.enabled = false;
        }

        void OnEnable()
        {
            m_Renderer.SetActive(false);
        }

        /// <summary>
        /// Equip reads this flag, so it must be set before Equip to affect the equip-time display.
        /// </summary>
        public void AllwaysShow(bool alwaysShow)
        {
            AlwaysShow = alwaysShow;
        }

        public void Equip(Unit2 invoker,float showTime = 0.3f)
        {
            m_Unit = invoker;
            m_Unit.AddStatus(UnitState2.DamageImmue | UnitState2.FireImmune | UnitState2.PoisonImmune | UnitState2.IceImmune);
            m_Collider.enabled = true;
            // As in Unequip, each Equip adds one subscription, so calls must be paired.
            m_Unit.GetSceneComponent<HurtBaseCmp>().BeforeDamage += OnHurt;

            ModelSpineCmp spineCmp = m_Unit.GetSceneComponent<ModelSpineCmp>();
            if(spineCmp){
                spineCmp.AttachEffectsToBody = false;
            }

            // Example: AlwaysShow true and Equip(unit, 2f) shows the visual at once, and after 2 s
            // the coroutine calls HideShield, which hides it immediately.
            if(AlwaysShow){
                ShowShield(showTime);
                StartCoroutine(wait(showTime,()=>{
                    HideShield(0.3f);
                }));
            }
        }


        /// <summary>
        /// Runs action once after time seconds of scaled game time.
        /// </summary>
        IEnumerator wait(float time,Action action){
            yield return new WaitForSeconds(time);
            action();
        }

        public void Unequip()
        {
            if (m_Unit != null)
            {
                // These are the same four flags Equip adds.
                m_Unit.RemoveStatus(UnitState2.DamageImmue | UnitState2.FireImmune | UnitState2.PoisonImmune | UnitState2.IceImmune);
                m_Collider.enabled = false;
                m_Unit.GetSceneComponent<HurtBaseCmp>().BeforeDamage -= OnHurt;

                ModelSpineCmp spineCmp = m_Unit.GetSceneComponent<ModelSpineCmp>();
                if(spineCmp){
                    spineCmp.AttachEffectsToBody = true;
                }

                m_Unit = null;
            }
        }

        void OnHurt(Unit2 c, DamageInfo info)
        {
            // In AlwaysShow mode damage does not flash the shield.
            if(!AlwaysShow){
                ShowShield(0.3f).Then(() => HideShield(0.3f));
            }
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            if (col.CompareTag(Tags.SwordTag))
            {
                var controller = col.GetComponentInParent<WeaponController>();
                if (controller != null)
                {
                    var attacker = controller.Owner;
                    if (attacker != null)
                    {
                        // Skips attackers that the filter does not count as enemies of m_Unit.
                        if (!filter.IsTargetType(m_Unit, attacker)) return;
                        if(!AlwaysShow){
                            ShowShield(0.3f).Then(() => HideShield(0.3f));
                        }
                    }
                }
            }

            if (col.CompareTag(Tags.BulletTag))
            {
                var controller = col.GetComponent<UnitController>();
                if (!filter.IsTargetType(m_Unit, controller.Data)) return;
                if(!AlwaysShow){
                    ShowShield(0.3f).Then(() => HideShield(0.3f));
                }
            }
        }

        public IPromise2 ShowShield(float time)
        {

            Promise promise = new Promise();

            // Killing by instance ID drops the delayed resolve of an earlier ShowShield, so an old
            // chain cannot hide this new showing early.
            DOTween.Kill(GetInstanceID());
            m_Renderer.SetActive(true);
            // The visual appears at once. time only delays the promise, whose resolve starts
            // HideShield in the flash chain, so a flash lasts about 0.3 s.
            DOVirtual.DelayedCall(time, () => promise.Resolve()).SetId(GetInstanceID());
            return promise;
        }

        /// <summary>
        /// 返回一个 Promise
        /// </summary>
        public IPromise2 HideShield(float time)
        {
            Promise promise = new Promise();
            DOTween.Kill(GetInstanceID());
            // Hides at once, whatever time is passed.
            m_Renderer.SetActive(false);
            return promise;
        }

        /// <summary>
        /// Shared by both trigger branches to limit flashes to enemies of m_Unit.
        /// </summary>
        private TargetFilter filter = TargetFilter.AllEnemies;
    }
}
