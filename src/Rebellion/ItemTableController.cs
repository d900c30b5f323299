/*
 * Pedestal that shows a spawned item and reports when it is taken. Awake finds the Center, Active,
 * Inactive, Light and Particle children by name. ActiveTable and InactiveTable cross-fade the two
 * sprites and toggle the light loop and the particle emission. PlaceItem spawns a non-dropping
 * pickup at the center and hooks its Picked event, so a pickup turns the table inactive and fires
 * Consumed once. DiscardItem despawns the placed item through TrashMan.
 */
using DG.Tweening;
using Rebellion.DropItem;
using Rebellion.Item;
using Spine.Unity;
using System;
using UnityEngine;
namespace Rebellion
{
    public class ItemTableController : MonoBehaviour
    {
        /// <summary>
        /// Fires on the first pickup, after which it is cleared, so later pickups do not notify.
        /// </summary>
        public event Action<ItemTableController> Consumed;
        /// <summary>
        /// Seconds used for the sprite fades and for mixing out the light.
        /// </summary>
        public float AnimationDuration = 1f;
        public GameObject PlacedItem
        {
            get
            {
                return item;
            }
        }
        Transform Center;
        SpriteRenderer Active;
        SpriteRenderer Inactive;
        SkeletonAnimation Light;
        ParticleSystem Particle;
        GameObject item;
        private void Awake()
        {
            // Only direct children are scanned; missing ones stay null, and only Particle is
            // null-checked later.
            foreach (Transform child in transform)
            {
                switch (child.name)
                {
                    case "Center":
                        Center = child;
                        break;
                    case "Active":
                        Active = child.GetComponent<SpriteRenderer>();
                        break;
                    case "Inactive":
                        Inactive = child.GetComponent<SpriteRenderer>();
                        break;
                    case "Light":
                        Light = child.GetComponent<SkeletonAnimation>();
                        break;
                    case "Particle":
                        Particle = child.GetComponent<ParticleSystem>();
                        break;
                }
            }
        }
        void OnItemPicked(Unit2 unit, DropItemCmp dropItem)
        {
            InactiveTable();
            if (Consumed != null)
            {
                Consumed(this);
                // Setting the event to null removes every subscriber at once.
                Consumed = null;
            }
        }
        public void DiscardItem()
        {
            // Does nothing when no item has been placed.
            if (item)
            {
                TrashMan.despawn(item);
            }
        }
        public void ActiveTable()
        {
            Active.DOFade(1, AnimationDuration);
            Inactive.DOFade(0, AnimationDuration);
            Light.state.SetAnimation(0, "animation", true);
            if (Particle != null)
            {
                // The emission module is a struct view onto the particle system, so setting
                // enabled on this copy changes the system itself.
                var emission = Particle.emission;
                emission.enabled = true;
            }
        }
        public void InactiveTable()
        {
            Active.DOFade(0, AnimationDuration);
            Inactive.DOFade(1, AnimationDuration);
            // The empty animation mixes the light out over the fade duration instead of cutting
            // it.
            Light.state.SetEmptyAnimation(0, AnimationDuration);
            if (Particle != null)
            {
                var emission = Particle.emission;
                emission.enabled = false;
            }
        }
        public void PlaceItem()
        {
            if (UnityEngine.Random.Range(-1.0f, 1.0f) > 0f)
            {
                // Vector3.back shifts the item one unit along negative z from the center point.
                item = MapSystem.Instance2.DropItemManager.SpawnAmmoNoDrop(Center.position + Vector3.back, 0, true);
                item.GetComponent<APickupCmp>().Picked += OnItemPicked;
            }
            else
            {
                item = MapSystem.Instance2.DropItemManager.SpawnAmmoNoDrop(Center.position + Vector3.back, 0, true);
                item.GetComponent<APickupCmp>().Picked += OnItemPicked;
            }
        }
        /// <summary>
        /// Unknown kinds place nothing and leave item unchanged.
        /// </summary>
        public void PlaceItem(ItemKind itemType, int id)
        {
            switch (itemType)
            {
                case ItemKind.Ammo:
                    item = MapSystem.Instance2.DropItemManager.SpawnAmmoNoDrop(Center.position + Vector3.back, id, true);
                    item.GetComponent<APickupCmp>().Picked += OnItemPicked;
                    break;
                case ItemKind.LifeFlask:
                    // Life flasks ignore id and always use 3.
                    item = MapSystem.Instance2.DropItemManager.SpawnLifeFlaskNoDrop(Center.position + Vector3.back, 3, true);
                    item.GetComponent<APickupCmp>().Picked += OnItemPicked;
                    break;
                case ItemKind.Ornament:
                    item = MapSystem.Instance2.DropItemManager.SpawnOrnamentNoDrop(Center.position + Vector3.back, id, true);
                    item.GetComponent<APickupCmp>().Picked += OnItemPicked;
                    break;
                case ItemKind.Ability:
                    item = MapSystem.Instance2.DropItemManager.SpawnAbilityNoDrop(Center.position + Vector3.back, id, true);
                    item.GetComponent<APickupCmp>().Picked += OnItemPicked;
                    break;
                default:
                    break;
            }
        }

    }
}
