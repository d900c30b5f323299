/*
 * Shows a fading shield sprite on a unit and makes the unit immune while it is equipped. Equip
 * adds four immunity flags to the unit, enables the trigger collider and subscribes OnHurt to the
 * unit's BeforeDamage event, and Unequip undoes each of these. Damage about to land, or an enemy
 * sword or bullet entering the trigger, makes the sprite fade in over 0.3 s and then out over 0.3
 * s. Both fades are DOTween tweens tagged with this object's instance ID, so starting one cancels
 * whichever fade is running.
 */
using UnityEngine;
using DG.Tweening;
using Promises;
using Rebellion.Item;
using Rebellion.World.ResultData;

namespace Rebellion
{
    public class Shield : MonoBehaviour
    {  
        private SpriteRenderer m_Renderer;
        private Unit2 m_Unit;
        private Collider2D m_Collider;

        void Awake()
        {
            m_Renderer = GetComponent<SpriteRenderer>();
            m_Collider = GetComponent<Collider2D>();
            // The collider starts disabled, so sword and bullet triggers only register between
            // Equip and Unequip.
            m_Collider.enabled = false;
        }

        void OnEnable()
        {
            // Resetting alpha to 0 whenever the object is enabled keeps the shield invisible until
            // a hit fades it in.
            var color = m_Renderer.color;
            color.a = 0;
            m_Renderer.color = color;
        }

        public void Equip(Unit2 invoker)
        {
            m_Unit = invoker;
            // Unequip removes exactly these four flags, so the two sets must stay identical.
            m_Unit.AddStatus(UnitState2.DamageImmue | UnitState2.FireImmune | UnitState2.PoisonImmune | UnitState2.IceImmune);
            m_Collider.enabled = true;
            // Each Equip adds one subscription and Unequip removes one, so calls must be paired to
            // avoid duplicate flashes.
            m_Unit.GetSceneComponent<HurtBaseCmp>().BeforeDamage += OnHurt;

            ModelSpineCmp spineCmp = m_Unit.GetSceneComponent<ModelSpineCmp>();
            // Unity's bool conversion skips a missing or destroyed spine component.
            if(spineCmp){
                spineCmp.AttachEffectsToBody = false;
            }
        }

        public void Unequip()
        {
            // Calling Unequip before Equip, or a second time, does nothing because of this check.
            if (m_Unit != null)
            {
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
            ShowShield(0.3f).Then(() => HideShield(0.3f));
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            // A collider carries a single tag, so at most one of these two branches runs.
            if (col.CompareTag(Tags.SwordTag))
            {
                var controller = col.GetComponentInParent<WeaponController>();
                if (controller != null)
                {
                    var attacker = controller.Owner;
                    if (attacker != null)
                    {
                        // A return here ends the handler for attackers the filter rejects, such as
                        // allies.
                        if (!filter.IsTargetType(m_Unit, attacker)) return;
                        ShowShield(0.3f).Then(() => HideShield(0.3f));
                    }
                }
            }

            if (col.CompareTag(Tags.BulletTag))
            {
                var controller = col.GetComponent<UnitController>();
                if (!filter.IsTargetType(m_Unit, controller.Data)) return;

                ShowShield(0.3f).Then(() => HideShield(0.3f));
            }
        }

        public IPromise2 ShowShield(float time)
        {
            Promise promise = new Promise();
            // Cancelling the running fade first stops a show and a hide from fighting over the
            // alpha when hits come quickly.
            DOTween.Kill(GetInstanceID());
            var tween = m_Renderer.DOFade(1, time).SetId(GetInstanceID());
            // Resolving on completion is what starts HideShield in the flash chain.
            tween.onComplete = () => promise.Resolve();
            return promise;
        }

        /// <summary>
        /// 返回一个 Promise
        /// </summary>
        public IPromise2 HideShield(float time)
        {
            Promise promise = new Promise();
            DOTween.Kill(GetInstanceID());
            var tween = m_Renderer.DOFade(0, time).SetId(GetInstanceID());
            tween.onComplete = () => promise.Resolve();
            return promise;
        }

        /// <summary>
        /// Used by both trigger branches to let only enemies of m_Unit cause a flash.
        /// </summary>
        private TargetFilter filter = TargetFilter.AllEnemies;
    }
}
