/*
 * Unit component that finds the Shield2 among its children and forwards to it. Init must store the
 * unit before EnableShield, or Equip receives null.
 */
using UnityEngine;
using DG.Tweening;
using Rebellion.Item;

namespace Rebellion
{
    public class Shield2Cmp: UnitComponent, IInitializable
    {
        private Shield2 m_Shield2;
        private Unit2 m_unit;

        protected override void Awake()
        {
            base.Awake();
            m_Shield2 = GetComponentInChildren<Shield2>();
        }

        public void Init(Unit2 unit)
        {
            m_unit = unit;
        }

        /// <summary>
        /// Call this before EnableShield for the flag to affect the equip-time display.
        /// </summary>
        public void AllwaysShow(bool alwaysShow){
            m_Shield2.AllwaysShow(alwaysShow);
        }

        /// <summary>
        /// showTime only matters when AlwaysShow is set.
        /// </summary>
        public void EnableShield(float showTime = 0.3f)
        {
            m_Shield2.Equip(m_unit, showTime);
        }

        public void DisableShield()
        {
            m_Shield2.Unequip();
        }
    }
}
