/*
 * Rolls and caches percentage chances for a unit's crit and on-hit effects. Init looks up the six
 * stat components on the controller's unit and clears every cached result. Each Is method rolls a
 * fresh result when re is true, or returns the last roll when false, so several checks for one hit
 * can share a single roll.
 */
namespace Rebellion
{
    using UnityEngine;


    public sealed class CritCmp : UnitComponent, IInitializable
    {
        CritStats m_comp_prop_crit;
        bool m_is_crit;

        PrimaryStats m_comp_prop_chance_fire;
        bool m_is_fire;

        SecondaryStats m_comp_prop_chance_poison;
        bool m_is_poison;

        ExtendedStats m_comp_prop_chance_ice;
        bool m_is_ice;

        ReserveStats m_comp_prop_chance_movementslow;
        bool m_is_slow;

        StunStats m_comp_prop_chance_stun;
        bool m_is_stun;

        public void Init(Unit2 unit)
        {
            m_comp_prop_crit = controller.Data.FindComponent<CritStats>();
            m_is_crit = false;

            m_comp_prop_chance_fire = controller.Data.FindComponent<PrimaryStats>();
            m_is_fire = false;

            m_comp_prop_chance_poison = controller.Data.FindComponent<SecondaryStats>();
            m_is_poison = false;

            m_comp_prop_chance_ice = controller.Data.FindComponent<ExtendedStats>();
            m_is_ice = false;

            m_comp_prop_chance_movementslow = controller.Data.FindComponent<ReserveStats>();
            m_is_slow = false;

            m_comp_prop_chance_stun = controller.Data.FindComponent<StunStats>();
            m_is_stun = false;
        }

        /// <summary>
        /// Random.Range with integer bounds excludes the upper one, so rolls run 1 to 100 and a
        /// Chance of 30 succeeds 30 times in 100; 0 never succeeds and 100 or more always does.
        /// </summary>
        public bool IsCritical(bool re = true)
        {
            if (m_comp_prop_crit == null)
                return false;

            // The Critical status forces true without rolling and without changing the cached
            // result.
            if (controller.Data.HasStatus(UnitState2.Critical))
                return true;

            if (re)
                m_is_crit = UnityEngine.Random.Range(1, 101) <= m_comp_prop_crit.Chance;
            return m_is_crit;
        }

        /// <summary>
        /// Reads the crit stats cached by Init; IsCritical returning true implies they exist.
        /// </summary>
        public int GetCritMultiplier()
        {
            return m_comp_prop_crit.Multiplier;
        }

        public bool IsFire(bool re = true)
        {
            // A missing stat component means no chance at all, whatever re asks.
            if (m_comp_prop_chance_fire == null)
                return false;

            if (re)
                m_is_fire = UnityEngine.Random.Range(1, 101) <= m_comp_prop_chance_fire.Value;
            return m_is_fire;
        }

        public bool IsPoison(bool re = true)
        {
            if (m_comp_prop_chance_poison == null)
                return false;

            if (re)
                m_is_poison = UnityEngine.Random.Range(1, 101) <= m_comp_prop_chance_poison.Value;
            return m_is_poison;
        }

        public bool IsIce(bool re = true)
        {
            if (m_comp_prop_chance_ice == null)
                return false;

            if (re)
                m_is_ice = UnityEngine.Random.Range(1, 101) <= m_comp_prop_chance_ice.Value;
            return m_is_ice;
        }

        public bool IsSlow(bool re = true)
        {
            if (m_comp_prop_chance_movementslow == null)
                return false;

            if (re)
                m_is_slow = UnityEngine.Random.Range(1, 101) <= m_comp_prop_chance_movementslow.Value;
            return m_is_slow;
        }

        public bool IsStun(bool re = true)
        {
            if (m_comp_prop_chance_stun == null)
                return false;

            // Stun reads Chance, like crit, while the other effects read Value.
            if (re)
                m_is_stun = UnityEngine.Random.Range(1, 101) <= m_comp_prop_chance_stun.Chance;
            return m_is_stun;
        }
    }
}
