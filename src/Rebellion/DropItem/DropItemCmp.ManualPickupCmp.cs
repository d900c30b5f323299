/*
 * Lets a unit pick up a drop by hand through a child Pickable, charging gold when PickupCost is
 * above zero. Awake wires the Pickable's pick, outline and range events to the handlers here.
 * Range changes are raised again as Entered and Exited with the unit's data and the drop, and
 * outlining shows or hides the item info. A successful pickup raises Picked, clears all
 * subscribers, despawns the object and shows any picked message.
 */
using System;
using UnityEngine;

namespace Rebellion.DropItem
{
    [AddComponentMenu("DropItem/ManualPickupCmp")]
    public class ManualPickupCmp : APickupCmp
    {
        public event Action<Unit2, DropItemCmp> Entered;
        public event Action<Unit2, DropItemCmp> Exited;

        protected Pickable pickable;

        protected override void Awake()
        {
            base.Awake();
            // A Pickable is required somewhere in the children; these subscriptions are made in
            // Awake.
            pickable = GetComponentInChildren<Pickable>();
            pickable.PickedUpEvent += OnPickedUp;
            pickable.OutlineEvent += OnOutline;
            pickable.EnterRangeEvent += OnEnterRange;
            pickable.ExitRangeEvent += OnExitRange;
        }

        /// <summary>
        /// Gold is checked before the hero picks the item and taken once the pickup succeeds. A shortfall shows a message
        /// and leaves the item in place.
        /// </summary>
        protected virtual void OnPickedUp(UnitController unit)
        {
            if(PickupCost > 0)
            {
                GoldCmp goldCmp = unit.GetComponent<GoldCmp>();
                if(goldCmp.CurrentGold() < PickupCost)
                {
                    Singleton<DialogManager>.Instance.Find<GameMessageUI>().Show("金币不足"+ PickupCost, 3);
                    return;
                }
            }
            // The hero's PickUpItem decides success, and gold is only taken after it returns true,
            // so a refused pickup costs nothing. For example, a PickupCost of 50 with 60 gold
            // passes the check and leaves 10 after the pickup succeeds.
            if(unit.GetComponent<HeroCmp>().PickUpItem(DropComponent.Item,this.transform.position))
            {
                if(PickupCost > 0)
                {
                    unit.GetComponent<GoldCmp>().ConsumeGold(PickupCost);
                }
                RaisePicked(unit.Data);
                // Picked is raised before subscribers are dropped, and both happen before the
                // object is despawned.
                ClearEvent();
                TrashMan.despawn(gameObject);
                // Only blueprints produce a message here; see ShowItemPickedInfo.
                DropItemCmp.ShowItemPickedInfo(DropComponent.Item.ItemType,DropComponent.Item.Id);
            }
        }

        private void OnEnterRange(UnitController unit)
        {
            Entered?.Invoke(unit.Data, DropComponent);
        }

        private void OnExitRange(UnitController unit)
        {
            Exited?.Invoke(unit.Data,DropComponent);
        }

        void OnOutline(bool detected)
        {
            if(detected)
            {
                // The info is placed 0.2 units above the drop.
                DropItemCmp.ShowItemInfo(DropComponent.Item, transform.position+new Vector3(0,.2f));
            }
            else
            {
                // Losing the outline hides both item panels and the ability display, covering
                // every panel ShowItemInfo can open.
                Singleton<DialogManager>.Instance.Find<ItemMessageUI>().Hide();
                Singleton<DialogManager>.Instance.Find<ItemMessageUI2>().Hide();
                GameUI.Instance.AbilityDisplay.Hide();
            }

        }

        /// <summary>
        /// Removes this class's Entered and Exited subscribers along with those the base class
        /// clears.
        /// </summary>
        public override void ClearEvent()
        {
            base.ClearEvent();
            Entered = null;
            Exited = null;
        }

    }
}
