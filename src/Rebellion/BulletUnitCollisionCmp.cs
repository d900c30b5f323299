/*
 * Resolves what happens when a bullet touches a collider that belongs to a unit. Process rejects
 * non-units, units already recorded in DamagedUnitsCmp and units the collision filter refuses. It
 * then updates heavy-hit stacks, applies knockback, picks chaining or piercing, raises
 * attack-landed events around the damage call, applies on-hit effects and may kill the bullet.
 * Pierce and Chain both record the struck unit so later contacts skip it, and Chain also steers
 * the bullet toward the nearest open target.
 */
namespace Rebellion {
    using UnityEngine;
    
    public class BulletUnitCollisionCmp : UnitComponent {
        protected BulletCmp Bullet;
        protected BulletCollisionCmp Collision;
        protected BulletDieCmp Die;
        protected bool HasDie;
        protected DamagedUnitsCmp DamagedUnits;
        private BaseMove baseMove;
        protected Collider2D Collider;
        protected BulletExplosionCmp Explosion;
        /// <summary>
        /// Shared result buffer for the chain search; OverlapCircleNonAlloc fills at most its 10
        /// slots, so only that many nearby bodies are considered per chain.
        /// </summary>
        protected readonly Collider2D[] OverlapBuffer = new Collider2D[10];
        /// <summary>
        /// Radius in world units, measured from the owning controller, within which Chain looks for
        /// its next target; it is static, so every instance shares one value.
        /// </summary>
        protected static float ChainRadius = 10f;

        /// <summary>
        /// Caches sibling components once; HasDie keeps the null test so Process only checks a
        /// bool.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            Bullet = GetComponent<BulletCmp>();
            Collision = GetComponent<BulletCollisionCmp>();
            Die = GetComponent<BulletDieCmp>();
            HasDie = Die != null;
            DamagedUnits = GetComponent<DamagedUnitsCmp>();
            baseMove = GetComponent<BaseMove>();
            Collider = GetComponent<Collider2D>();
            Explosion = GetComponent<BulletExplosionCmp>();
        }

        public virtual HitResult Process(Collider2D other) {
            var unit = other.GetComponentInParent<UnitController>();
            if (!unit) {
                return HitResult.NotHit;
            }

            // Units already recorded by Pierce or Chain are ignored, so a piercing or chaining
            // bullet damages each unit at most once while the list lasts.
            if (DamagedUnits && DamagedUnits.HasUnit(unit.Data)) {
                return HitResult.NotHit;
            }

            if (!Collision.Filter(unit.Data)) {
                return HitResult.NotHit;
            }

            var result = HitResult.Hitted;
            
            //Test for Heavy Hit
            StackCmp stackCmp = unit.GetComponent<StackCmp>();
            // The heavy-hit lookup key is the item's attack interval divided by the owner's attack
            // speed stat; an interval of 1.2 at speed 2 looks up 0.6. When config returns data,
            // the target's stack limits are overwritten before the stack for this item instance is
            // increased.
            if (stackCmp) {
                var item = Bullet.AttachedItem;
                if (item != null) {
                    var walker = item.Owner.FindComponent<AttackSpeedStat>();
                    var data = ConfigManager.Instance.GetHeavyHitData(item.AttackInterval / walker.Value);
                    if(data != null) {
                        stackCmp.MaxInterval = data.Interval;
                        stackCmp.MaxStack = data.Times;
                        stackCmp.IncreaseStack(item.InstanceId);
                    }
                }
            }

            var hitPoint = this.GetHitPoint(other);

            var isPierce = (Bullet.BulletFlags & BulletFlags.Pierce) != 0;
            // Knockback pushes the target along this bullet's current movement direction by the
            // configured distance; a zero or negative distance skips it.
            if (Bullet.KnockBack) {
                float knockbackDistance = Bullet.Data.KnockbackDistance;
                if (knockbackDistance > 0f) {
                    MovementCmp movement = unit.GetComponent<MovementCmp>();
                    if (movement) {
                        movement.Knockback(GetComponent<BaseMove>().GetDirect(), knockbackDistance, true);
                    }
                }
            }

            var isChaining = (Bullet.BulletFlags & BulletFlags.Chaining) != 0;
            // Chaining takes precedence when both flags are set. A successful chain reports
            // Pierce2, while a failed one falls back to Hitted, so the die check below can end the
            // bullet.
            if(isChaining) {
                result = Chain(unit.Data, hitPoint) ? HitResult.Pierce2 : HitResult.Hitted;
            } else
            if (isPierce) {
                Pierce(unit.Data, hitPoint);
                result = HitResult.Pierce;
            }

            var hurt = unit.GetComponent<HurtBaseCmp>();
            // HitUnit is an override hook; the base version always returns true, so damage reaches
            // every unit with a HurtBaseCmp unless a subclass refuses.
            if (hurt && HitUnit(unit, hitPoint, result)) {
                
                var explosionBuff = controller.Modifier.GetModifierByName("modifier_bullet_explosion_buff");
                var damageKind = Bullet.GetDamageType(unit);
                var damageInfo = new DamageInfo(Bullet.Damage, Bullet.addDamage, Bullet.Data.IsMelee == 1, damageKind, true);
                damageInfo.Bullet = Bullet.Data;
                // Listeners hear about the hit before damage is dealt and again after it, in that
                // order.
                NotifyAttackLanded(unit.Data, controller.Data, hitPoint, ref damageInfo);

                // Plain hits trigger the explosion here, while piercing triggers it inside Pierce
                // and chaining inside Chain.
                if (Explosion && !isPierce && !isChaining) {
                    Explosion.HitUnit(hitPoint, unit.Data, false);
                }
                // On a plain hit with the explosion buff modifier present, direct damage, the
                // after-event and on-hit effects are all skipped.
                if (explosionBuff == null || isChaining || isPierce) {
                    hurt.TakeDamage(controller.Owner, damageInfo);
                    NotifyAttackLandedAfter(unit.Data, controller.Data, hitPoint, damageInfo);

                    HandleHitDebuff(unit.Data, controller.Data);
                }
            }

            // Only a plain hit can kill the bullet; pierce and successful chain results keep it
            // alive.
            if (result == HitResult.Hitted && HasDie && Collision.DieOnCollision) {
                Die.Die(null, null, true);
            }

            return result;
        }

        /// <summary>
        /// Raises the pre-damage event on every ability of this bullet's modifier component, then
        /// forwards the hit to the owner's AttackCmp. The pooled context is returned right after
        /// the loop, so abilities must not keep it beyond RaiseEvent.
        /// </summary>
        protected void NotifyAttackLanded(Unit2 target, Unit2 attacker, Vector2 hitPoint, ref DamageInfo damageInfo) {
            var modifiers = base.GetComponent<UnitModifierCmp>();
            if (modifiers) {
                var context = Utils.ObjectPool<Rebellion.Abilities.AttackEventArgs>.Rent().Initialize(target, attacker, damageInfo, hitPoint);
                modifiers.ForEach(delegate (Rebellion.Abilities.Ability2 ability) {
                    ability.RaiseEvent(Rebellion.Abilities.ModifierTokens.TokenJuliet, context);
                });
                Utils.ObjectPool<Rebellion.Abilities.AttackEventArgs>.Return(context);
            }
            var ATTACK_COMPONENT = controller.Owner.GetSceneComponent<AttackCmp>();
            if (ATTACK_COMPONENT) ATTACK_COMPONENT.OnAttackLanded(target, damageInfo);
        }

        /// <summary>
        /// Counterpart of NotifyAttackLanded, raised after TakeDamage with a different event token
        /// and AttackCmp callback.
        /// </summary>
        protected void NotifyAttackLandedAfter(Unit2 target, Unit2 attacker, Vector2 hitPoint, DamageInfo damageInfo) {
            var modifiers = base.GetComponent<UnitModifierCmp>();
            if (modifiers) {
                var context = Utils.ObjectPool<Rebellion.Abilities.AttackEventArgs>.Rent().Initialize(target, attacker, damageInfo, hitPoint);
                modifiers.ForEach(delegate (Rebellion.Abilities.Ability2 ability) {
                    ability.RaiseEvent(Rebellion.Abilities.ModifierTokens.MarkerSierra, context);                    
                });
                Utils.ObjectPool<Rebellion.Abilities.AttackEventArgs>.Return(context);
            }
            var ATTACK_COMPONENT = controller.Owner.GetSceneComponent<AttackCmp>();
            if (ATTACK_COMPONENT) ATTACK_COMPONENT.OnAttackLandedAfter(target, damageInfo);
        }

        /**
         *  Handle effects that are on attacks
         */
        public static void HandleHitDebuff(Unit2 target, Unit2 attacker) {
            // Rolls on-hit effects from the attacker's CritCmp, falling back to its owner's. Each
            // Is call receives true and its result decides which effect is applied; without a
            // CritCmp every flag stays false.
            bool isFire = false, isPoison = false, isIce = false, isSlow = false, isStun = false;

            var CritCmp = attacker.GetSceneComponent<CritCmp>();
            // find in owners
            if (CritCmp == null && attacker.Owner != null)
                CritCmp = attacker.Owner.GetSceneComponent<CritCmp>();
            if (CritCmp != null) {
                CritCmp.IsCritical(true);
                CritCmp.GetCritMultiplier();
                isFire = CritCmp.IsFire(true);
                isPoison = CritCmp.IsPoison(true);
                isIce = CritCmp.IsIce(true);
                isSlow = CritCmp.IsSlow(true);
                isStun = CritCmp.IsStun(true);
            }

            if (isFire) {
                Rebellion.Abilities.ItemCustomAbility.ApplyFire(target, attacker, null, false);
            }
            if (isPoison) {
                Rebellion.Abilities.ItemCustomAbility.ApplyPoison(target, attacker, null);
            }
            // ApplyIce runs on every hit, and its last argument carries whether the ice roll
            // succeeded.
            if (isIce) {
                Rebellion.Abilities.ItemCustomAbility.ApplyIce(target, attacker, null, true);
            } else {
                Rebellion.Abilities.ItemCustomAbility.ApplyIce(target, attacker, null, false);
            }
            if (isSlow) {
                Rebellion.Abilities.ItemCustomAbility.ApplySlow(target, attacker, null);
            }
            if (isStun) {
                Rebellion.Abilities.ItemCustomAbility.ApplyStun(target, attacker, null);
            }
        }

        /// <summary>
        /// Re-reads the DamagedUnitsCmp reference, picking up one that was added after Awake ran.
        /// </summary>
        public void FindDamagedUnitCmp() {
            DamagedUnits = GetComponent<DamagedUnitsCmp>();
        }

        /// <summary>
        /// Uses the closest point on the other collider as the hit point; if the distance query is
        /// invalid, it falls back to the bullet's own position.
        /// </summary>
        protected virtual Vector2 GetHitPoint(Collider2D other) {
            var ColDist = Collider.Distance(other);
            if (ColDist.isValid) {
                return ColDist.pointB;
            }
            return transform.position;
        }

        public virtual bool HitUnit(UnitController unit, Vector2 hitPoint, HitResult result) {
            return true;
        }

        /// <summary>
        /// Records the unit so Process ignores it on later contacts, fetching the DamagedUnitsCmp
        /// first if none is cached.
        /// </summary>
        public virtual void Pierce(Unit2 unit, Vector2 hitPoint) {
            if (!DamagedUnits) {
                DamagedUnits = GetComponent<DamagedUnitsCmp>();
            }
            DamagedUnits.AddUnit(unit);
            if (Explosion) {
                Explosion.PierceUnit(hitPoint, false);
            }
        }

        /// <summary>
        /// Records the struck unit, then looks for the nearest unrecorded unit within ChainRadius
        /// that passes the filter and has a line to the controller not crossed by anything on the
        /// bullet object layer. Returns false only when bodies overlap the circle but none
        /// qualifies; with no overlapping bodies at all, the result stays true.
        /// </summary>
        public virtual bool Chain(Unit2 unit, Vector2 hitPoint) {
            var chained = true;
            if (!DamagedUnits) {
                DamagedUnits = GetComponent<DamagedUnitsCmp>();
            }
            DamagedUnits.AddUnit(unit);

            var origin = controller.transform.position;
            var count = Physics2D.OverlapCircleNonAlloc(origin, ChainRadius, OverlapBuffer, 1 << GameLayers.BodyLayer);
            if (count > 0) {
                float nearestDistance = float.MaxValue;
                Vector2 direction = Vector2.right;
                bool found = false;
                for (int i = 0; i < count; i++) {
                    var candidate = OverlapBuffer[i];
                    var candidateUnit = candidate.GetComponentInParent<UnitController>();
                    if (candidateUnit != null && Collision.Filter(candidateUnit.Data) && !DamagedUnits.HasUnit(candidateUnit.Data)) {
                        // The target point is the collider's transform position plus its local
                        // offset, measured from the controller's position.
                        var offset = (Vector2)candidate.transform.position + candidate.offset - (Vector2)origin;
                        var distance = offset.magnitude;
                        var blocked = Physics2D.Raycast(origin, offset, distance, 1 << GameLayers.BulletObjectLayer);
                        // Keeps the closest clear candidate; with candidates at distances 4 and 7,
                        // the bullet turns toward the one at 4.
                        if (!blocked && distance < nearestDistance) {
                            if (!found) {
                                found = true;
                            }
                            nearestDistance = distance;
                            direction = offset;
                        }
                    }
                }
                if (found) {
                    // Redirects the mover along the unnormalized offset toward the chosen target
                    // and realigns the shadow.
                    if (baseMove != null) {
                        baseMove.Run(direction);
                        Bullet.AdjustShadowPosition(Bullet.ShadowHeight);
                    }
                    if (Explosion) {
                        Explosion.HitUnit(hitPoint, unit, false);
                    }
                } else {
                    chained = false;
                }
            }
            return chained;
        }
    }
}
