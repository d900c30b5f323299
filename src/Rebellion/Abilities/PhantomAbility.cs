/*
 * Static handlers for one hero's abilities. Teleport moves the caster along its facing direction.
 * It first tries a free grid cell inside the current room, and otherwise casts its collider along
 * the path. Both routes end by raising MarkerFoxtrot on each modifier of the caster. Damage scales
 * a base value by chapter, MainAbilityStart raises MarkerGolf, and ReduceCD advances the cooldown
 * of another ability.
 */
using KVLib;
using Rebellion.Item;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public static class PhantomAbility
    {
        // 闪现
        public static void Teleport(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            float distance = 0;
            // Distance stays 0 when the special value is missing, so the target position is the
            // caster's own position.
            abilityBase.GetParamReader().TryGetSpecialFloat("distance", ref distance);
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var facingDirection = source.GetComponent<MovementCmp>().FacingDirection;
            var targetPos = (Vector2)source.transform.position + facingDirection * distance;
            var mapSystem = MapSystem.Instance2;
            // When the target is inside the room bounds, the grid is asked for the nearest free
            // space; if it finds none, control falls through to the collider cast below.
            if (mapSystem.Maps.CurrentRoom.WorldBounds.Contains(targetPos))
            {
                var nearestFreePos = mapSystem.Maps.Grid.FindNearestSpaceFromWorld(targetPos, mapSystem.Maps.CurrentRoom.WorldBounds, 2, 0);
                if (nearestFreePos != null)
                {
                    source.transform.position = nearestFreePos.Value;
                    var blinkArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
                    // The args come from a pool and go back to it only after every modifier has
                    // handled the event.
                    source.Modifier.ForEach((modifier) => modifier.RaiseEvent(ModifierTokens.MarkerFoxtrot, blinkArgs));
                    ObjectPool<UnitEventArgs>.Release(blinkArgs);
                    return;
                }
            }
            var collider = source.transform.GetComponent<Collider2D>();
            var hits = new RaycastHit2D[1];
            var cols = new Collider2D[1];
            ContactFilter2D filter = new ContactFilter2D();
            filter.useLayerMask = true;
            filter.SetLayerMask(1 << GameLayers.ObjectLayer | 1 << GameLayers.BulletObjectLayer);
            // The caster moves only when its collider overlaps nothing on the object or bullet
            // layers; otherwise it stays put, but the event below is still raised.
            if (collider.OverlapCollider(filter, cols) <= 0)
            {                
                // The cast sweeps the collider along the facing direction for the full distance.
                // On a hit the caster moves to the centroid, where the collider sits at contact,
                // so it stops short of the obstacle.
                var hitCount =  collider.Cast(facingDirection, filter, hits, distance);
                if (hitCount > 0)
                {
                    source.transform.position = hits[0].centroid;
                }
                else
                {
                    source.transform.position = targetPos;
                }
            }
            var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
            source.Modifier.ForEach((modifier) => modifier.RaiseEvent(ModifierTokens.MarkerFoxtrot, eventArgs));
            ObjectPool<UnitEventArgs>.Release(eventArgs);
        }

        public static void Damage(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            Ability3 context = abilityBase.GetParamReader();
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, data["Target"], context, abilityBase, target);
            int baseDamage = 0;
            abilityBase.GetParamReader().TryGetSpecialInt("base_damage", ref baseDamage);
            int level_ratio = 0;
            abilityBase.GetParamReader().TryGetSpecialInt("level_ratio", ref level_ratio);
            // Example: base_damage 10, level_ratio 5 and chapter index 2 give 10 + 5 * 2 = 20; a
            // missing value counts as 0.
            var finalDamage = baseDamage + level_ratio * MapSystem.Instance2.ChapterIndex;
            foreach (AbilityTarget abilityTarget in targets)
            {
                var hurtHealth = abilityTarget.TargetUnit.GetSceneComponent<HurtHealthCmp>();
                // Targets without a HurtHealthCmp are skipped.
                if (hurtHealth)
                {
                    hurtHealth.TakeDamage(abilityBase.GetCasterUnit(), new DamageInfo(finalDamage, 0f, false, DamageKind.Normal, true));
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }

        public static void MainAbilityStart(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
            source.Modifier.ForEach((modifier) => modifier.RaiseEvent(ModifierTokens.MarkerGolf, eventArgs));
            ObjectPool<UnitEventArgs>.Release(eventArgs);
        }

        public static void ReduceCD(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            Ability3 context = abilityBase.GetParamReader();
            var reduceCD = 1f;
            // Advances by 1 when "ReduceCD" gives no value. The ability name is looked up on the
            // caster's AbilityCmp.
            context.TryGetFloat(data["ReduceCD"], ref reduceCD);
            var abilityName = "";
            context.TryGetString(data["AbilityName"], ref abilityName);
            var ability = source.GetComponent<AbilityCmp>().GetAbilityByName(abilityName);
            ability.AdvanceCooldown(reduceCD);
        }
    }
}
