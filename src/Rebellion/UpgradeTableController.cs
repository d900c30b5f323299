/*
 * Acts as a free weapon upgrade station. A hero whose collider enters the trigger gets this table
 * registered as a pickup target, and leaving unregisters it. Each pickup raises the level of the
 * hero's weapon in slot 0 by one.
 */
using Rebellion.Item;

using UnityEngine;

namespace Rebellion
{
    public class UpgradeTableController : MonoBehaviour, IPickUpTarget
    {
        public void EnableOutLine(bool value)
        {
         
        }

        /// <summary>
        /// Does nothing when slot 0 holds no weapon. There is no cost and no limit on repeat
        /// pickups.
        /// </summary>
        public void OnPickUp(UnitController uc)
        {
            var eventChange = uc.GetComponent<HeroWeaponCmp>().GetWeapon(0);
            if (eventChange != null)
            {
                eventChange.Level += 1;
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            var player=other.GetComponentInParent<HeroCmp>();
            if (player)
            {
                Debug.Log("英雄靠近升级台！");
                player.RegisterPickUpEvent(this);
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            var player = other.GetComponentInParent<HeroCmp>();
            if (player)
            {
                Debug.Log("英雄离开升级台！");
                player.UnRegisterPickUpEvent(this);
            }
        }
    }
}
