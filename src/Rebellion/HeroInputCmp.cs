/*
 * Turns player input into hero actions. Pickup, SwitchWeapon and CastActiveAbility forward to
 * HeroCmp, HeroWeaponCmp and the state machine, and each does nothing while EnableInput is false.
 * Update reads the movement axes every frame and calls Move with the stick vector. When the stick
 * is released it calls Stand once. It also points MovementCmp's facing along the input, and in
 * custom-attack mode it writes GameController.shootDir, which HeroModelSpineCmp reads for aiming.
 */
using Promises;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Rebellion
{
    public sealed class HeroInputCmp : InputCmp
    {
        private HeroCmp m_Hero;
        private HeroWeaponCmp m_Weapon;
        private AbilityCmp m_Abi;
        /// <summary>
        /// Holds the result of the last Move, so Stand runs only on the first still frame after
        /// moving, not on every idle frame.
        /// </summary>
        private bool m_HasInput;
        MovementCmp mc;


        #region Unity Funcs
        protected override void Awake()
        {
            base.Awake();
            m_Hero = GetComponent<HeroCmp>();
            m_Weapon = GetComponent<HeroWeaponCmp>();
            m_Abi = GetComponent<AbilityCmp>();

            mc = GetComponent<MovementCmp>();
        }

        public void Pickup()
        {
            if (!EnableInput) return;
            m_Hero.TryToPickup();
        }

        public void SwitchWeapon()
        {
            if (!EnableInput) return;
            m_Weapon.SwitchWeapon();
        }

        /// <summary>
        /// 释放主动技能
        /// </summary>
        public void CastActiveAbility()
        {
            if (!EnableInput) return;
            var type = m_Abi.PrimaryAbility;
            var hp = controller.Data;
            // The ability sound, chosen by the unit's Rank, plays only for Hero-kind data. The
            // CastAbility event is sent for any kind.
            if(hp.Kind == UnitKind2.Hero)
            {
                Singleton<SoundManager>.Instance.PlayAbility(hp.Rank, transform.position, 0);
            }
            stateMachine.HandleEvent(StateEvent2.CastAbility, new AbilityEventData { Skill = type });
        }

        private void Update()
        {
            if (!EnableInput) return;

            var inputX = CrossPlatformInputManager.GetAxis("Horizontal");
            var inputY = CrossPlatformInputManager.GetAxis("Vertical");


            var AInputX = CrossPlatformInputManager.GetAxis("AHorizontal");
            var AInputY = CrossPlatformInputManager.GetAxis("AVertical");

            // Comparing with float.Epsilon means any non-zero axis value counts as movement; no
            // dead zone is applied here.
            if (Mathf.Abs(inputX) > float.Epsilon || Mathf.Abs(inputY) > float.Epsilon) //移动
            {
                var dir = new Vector2(inputX, inputY);
                // If Move returns false, the next still frame will not call Stand.
                m_HasInput = Move(dir);
                // shootDir follows the stick only in custom-attack mode, when no attack is running
                // and no target is locked. HeroModelSpineCmp sets hasLockTarget and uses shootDir
                // while attacking.
                if(GameController.customAttack && !GameController.inAttacking && !GameController.hasLockTarget)
                {
                    GameController.shootDir = dir;
                }
            }
            else if (m_HasInput) //停下来
            {
                m_HasInput = false;
                Stand();
            }

            if(Mathf.Abs(inputX) > float.Epsilon || Mathf.Abs(inputY) > float.Epsilon)
            {
                // The raw input vector is assigned without being normalized, so a half-tilted
                // stick gives a shorter facing vector.
                mc.FacingDirection = new Vector2(inputX, inputY);
            }
        }
        #endregion
    }
}
