/*
 * Unit component that finds the Shield among its children and forwards enable and disable to it,
 * using the unit stored by Init.
 */
using UnityEngine;
using DG.Tweening;
using Rebellion.Item;

namespace Rebellion
{
    public class ShieldCmp: UnitComponent, IInitializable
    {
        private Shield m_Shield;
        private Unit2 m_unit;

        protected override void Awake()
        {
            base.Awake();
            m_Shield = GetComponentInChildren<Shield>();
        }

        public void Init(Unit2 unit)
        {
            m_unit = unit;
        }

        /// <summary>
        /// Init must have run first, or Equip receives a null unit.
        /// </summary>
        public void EnableShield()
        {
            m_Shield.Equip(m_unit);
        }

        public void DisableShield()
        {
            m_Shield.Unequip();
        }
    }
}
