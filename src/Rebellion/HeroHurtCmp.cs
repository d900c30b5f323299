/*
 * Handles damage taken by a hero on top of HurtHealthCmp. Awake subscribes DamageHook to
 * IncomingDamageHook, so an Ice-attributed modifier adds one damage to an incoming hit and is then
 * consumed. When the base TakeDamage reports a hit, the model is tinted semi-transparent and a
 * timed window starts in which CanTakeDamage refuses further damage. Update counts that window
 * down and restores opaque white. Every TakeDamage call sets the session archive's beHurt flag,
 * whether or not the hit landed.
 */
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 英雄血量受伤组件
    /// </summary>
    public sealed class HeroHurtCmp : HurtHealthCmp
    {
        #region Const
        /// <summary>
        /// Seconds the hurt tint lasts, which is also how long CanTakeDamage rejects new hits after
        /// a landed one.
        /// </summary>
        private static float DMG_ANI_TIME = 0.3f;
        #endregion


        #region Fields
        /// <summary>
        /// Seconds left in the hurt window, counted down by Update while m_PlayingAni is true.
        /// </summary>
        private float m_AniTimer;
        /// <summary>
        /// True from PlayHurtAnimation until the timer runs out; CanTakeDamage returns false while
        /// it is set.
        /// </summary>
        private bool m_PlayingAni;
        private float m_LastDmgDuration;

        private ModelSpineCmp m_ModelSpine;
        private UnitModifierCmp m_Modifier;
        UnitController m_cc;

        #endregion

        #region Unity Funcs
        protected override void Awake()
        {
            base.Awake();
            m_ModelSpine = GetComponent<ModelSpineCmp>();
            m_Modifier = GetComponent<UnitModifierCmp>();
            // Removed again in OnDestroy, so the hook does not outlive this component.
            IncomingDamageHook += DamageHook;

            m_cc = GetComponent<UnitController>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            IncomingDamageHook -= DamageHook;
        }

        private void Update()
        {
            if (m_PlayingAni)
            {
                m_AniTimer -= Time.deltaTime;
                // At 60 fps (deltaTime about 0.0167) the 0.3 s window lasts about 18 frames before
                // the tint goes back to opaque white.
                if (m_AniTimer <= 0)
                {
                    m_PlayingAni = false;
                    m_ModelSpine.Tint(new Color(1f, 1f, 1f, 1f));
                }
            }
        }
        #endregion

        #region Public Funcs
        /// <summary>
        /// Returns the damage total after adjustment. If several modifiers carry the Ice attribute,
        /// only the last one found is removed, and the bonus is still +1. For example, a Total of 5
        /// with one Ice modifier becomes 6.
        /// </summary>
        public float DamageHook(Unit2 PreviousHp, Unit2 CurrentHp, DamageInfo DmgSrc)
        {
            CurrentHp.GetController();

            var dmgValue = DmgSrc.Total;

            // 检查是否有冰冻状态
            bool hasFrozen = false;
            Abilities.Ability2 frozen = null;
            foreach (var modifier in m_Modifier.GetModifiers())
            {
                if ((modifier.CurrentAttributes & Abilities.AbilityAttribute.Ice) != 0)
                {
                    hasFrozen = true;
                    frozen = modifier;
                }
            }

            if (hasFrozen)
            {
                // The removal runs after the loop has finished rather than during the enumeration.
                m_Modifier.RemoveModifier(frozen);
                dmgValue += 1;//增伤1
            }

            return dmgValue;
        }

        public override bool CanTakeDamage(Unit2 PreviousHp, DamageInfo DmgSrc)
        {
            // Checked before the base rule, so a hero inside the hurt window is refused regardless
            // of base state.
            if (m_PlayingAni)
            {
                return false;
            }

            if (!base.CanTakeDamage(PreviousHp, DmgSrc)) return false;

            return true;
        }


        public override bool TakeDamage(Unit2 CurrentHp, DamageInfo DmgSrc)
        {

            var ret = base.TakeDamage(CurrentHp, DmgSrc);
            // The hurt feedback, and with it the damage-refusal window, starts only when the base
            // reports that damage was applied.
            if (ret)
            {
                PlayHurtAnimation();
            }

            {
                // Set outside the ret check, so even a rejected hit marks the hero as hurt.
                ModuleLocator.Get<GameSessionManager>().Archive.beHurt = true;
            }
            return ret;
        }
        #endregion

        #region Private Funcs
        /// <summary>
        /// Each call restarts the full 0.3 s window rather than adding to the time left.
        /// </summary>
        private void PlayHurtAnimation()
        {
            m_AniTimer = DMG_ANI_TIME;
            m_PlayingAni = true;

            m_ModelSpine.Tint(new Color(1f, 1f, 1f, 0.6f));
        }
        #endregion
    }
}
