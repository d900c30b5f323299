/*
 * Defines ability actions that are built from key-value configuration and run against targets or
 * the caster's state. Each constructor reads its settings into fields through the owner's TryGet
 * helpers, and nested action lists are built by TargetResolver.LoadComponents. Initialize passes
 * down to those nested lists so child actions are prepared along with their parent. Most Execute
 * methods take a pooled target list, fill it through TargetResolver.ResolveTargets and return it
 * to the pool at the end. The branching actions choose a nested list from a status on the source
 * unit or from a random roll, and pass the incoming unit on to each child.
 */
using System;
using System.Collections.Generic;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Turns each resolved bullet target into a fan of `multiple` new bullets of the same bullet
    /// data. The fan is centered on the source bullet's facing and placed around the context's
    /// target position. Each new bullet gets the source's modifiers, owner, damage and shadow
    /// height.
    /// </summary>
    public class SpreadShotAbility : AbilityAction2
    {
        /// <summary>
        /// Number of bullets spawned per target; starts at 1 before configuration is read.
        /// </summary>
        private int multiple = 1;
        /// <summary>
        /// Angular step in degrees between neighbouring bullets in the fan.
        /// </summary>
        private float angle;
        /// <summary>
        /// Degrees added to the first bullet's angle, which rotates the whole fan.
        /// </summary>
        private float startAngleOffset;
        /// <summary>
        /// Radius from the center at which each bullet spawns; starts at 0.5 before configuration
        /// is read.
        /// </summary>
        private float splitOffset = 0.5f;
        public SpreadShotAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            // Values are written into the fields by reference, so the field initializers above are
            // the starting values.
            owner.TryGetInt(keyValue["Multiple"], ref multiple);
            owner.TryGetFloat(keyValue["Angle"], ref angle);
            owner.TryGetFloat(keyValue["StartAngleOff"], ref startAngleOffset);
            owner.TryGetFloat(keyValue["SplitOff"], ref splitOffset);
        }

        public override void Execute(Unit2 unit = null)
        {
            // Pooled list, returned to the pool at the end of Execute.
            var targets = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, base.targetData, base.owner, base.context, unit);
            // Read once and registered on every spawned bullet's DamagedUnitsCmp further down.
            var targetUnit = base.context.GetTargetUnit();
            foreach (var target in targets)
            {
                var sourceBullet = target.TargetUnit.GetSceneComponent<BulletCmp>();
                var bulletId = sourceBullet.Data.Id;
                var bulletData = ConfigManager.Instance.GetBulletData(bulletId);

                var right = target.TargetUnit.GetController().transform.right;
                // Atan2 of the bullet's right vector gives its facing in degrees, and half the
                // fan's span is subtracted so the fan is centered on it. Example: multiple 3,
                // angle 15, facing 0° gives baseAngle -15, so the bullets go out at -15°, 0° and
                // 15° before startAngleOffset is added.
                var baseAngle = (float) (Math.Atan2(right.y, right.x) * UnityEngine.Mathf.Rad2Deg) - (multiple - 1) * angle / 2f;
                baseAngle += startAngleOffset;
                // The fan is centered on the context's target position, not on the source bullet's
                // position.
                var center = base.context.GetTargetPosition();

                // Both modifier lists are read before PopOrdinalModifier is called on the source
                // bullet, so the values fetched beforehand are what get reproduced on the new
                // bullets.
                var sourceModifiers = sourceBullet.GetComponent<UnitModifierCmp>();
                var modifiers = sourceModifiers.GetModifiers();
                var ordinalModifiers = sourceModifiers.GetOrdinalModifiers();
                sourceModifiers.PopOrdinalModifier();

                for (var i = 0; i < multiple; i++)
                {
                    // Angle of bullet i, stepping by `angle` from baseAngle and converted to
                    // radians for Cos and Sin.
                    var radians = (baseAngle + angle * i) * UnityEngine.Mathf.Deg2Rad;
                    // Point on a circle of radius splitOffset around the center. For example, at
                    // 90° with splitOffset 0.5 it sits 0.5 units above the center.
                    var spawnPosition = center + new UnityEngine.Vector3((float)Math.Cos(radians), (float)Math.Sin(radians)) * splitOffset;
                    // Unit vector from the center to the spawn point. With splitOffset 0 the
                    // offset is zero, and Unity's normalized then returns the zero vector.
                    var direction = (spawnPosition - center).normalized;

                    // Uses the source bullet's team, and the spawn position worked out above.
                    var controller = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, sourceBullet.Team, spawnPosition);

                    var bullet = controller.GetComponent<BulletCmp>();
                    var bulletModifiers = bullet.GetComponent<UnitModifierCmp>();
                    foreach (var modifier in modifiers)
                    {
                        // PopEventModifier instances are not copied to the new bullets.
                        if (modifier is PopEventModifier) continue;

                        var host = modifier.GetModifierHost();
                        // Instead of reusing the modifier instance, the modifier is recreated from
                        // its host with the same caster and AbilityKey, bound to the new bullet's
                        // data.
                        var copy = (Ability2)host.CreateModifier(host.GetCaster(), bullet.Controller.Data, modifier.AbilityKey);
                        bulletModifiers.AddModifier(copy);
                    }

                    // Ordinal modifiers are recreated the same way and added to the same
                    // UnitModifierCmp.
                    foreach (var ordinal in ordinalModifiers)
                    {
                        var ordinalHost = ordinal.GetModifierHost();
                        var ordinalCopy = (Ability2)ordinalHost.CreateModifier(ordinalHost.GetCaster(), bullet.Controller.Data, ordinal.AbilityKey);
                        bulletModifiers.AddModifier(ordinalCopy);
                    }

                    // Enabled only after every copied modifier has been added.
                    bulletModifiers.EnableOrdinalModifier();
                    // Ownership and damage come from the source bullet, not from this ability's
                    // owner.
                    controller.Owner = sourceBullet.Controller.Owner;
                    bullet.Damage = sourceBullet.Damage;
                    bullet.StartMoveBullet(direction);
                    bullet.AdjustShadowPosition(sourceBullet.ShadowHeight);

                    if (targetUnit != null)
                    {
                        var damagedUnits = bullet.GetComponent<DamagedUnitsCmp>();
                        // Unity object truth test: false when the bullet prefab has no
                        // DamagedUnitsCmp.
                        if (!damagedUnits)
                        {
                            damagedUnits = bullet.gameObject.AddComponent<DamagedUnitsCmp>();
                            // Runs after the component is added, so the collision component can
                            // look up the newly added one.
                            bullet.GetComponent<BulletUnitCollisionCmp>().FindDamagedUnitCmp();
                        }

                        damagedUnits.AddUnit(targetUnit);
                    }
                }
            }

            Utils.ListPool<AbilityTarget>.Release(targets);
        }
    }
    
    /// <summary>
    /// Runs the OnTrue actions when the source unit has the BodyAuraDamageDouble status and the
    /// OnFalse actions otherwise. If a branch key is absent, that branch does nothing.
    /// </summary>
    public sealed class ConditionalBodyAuraAbility : AbilityAction2
    {
        private List<AbilityAction2> onTrue;
        private List<AbilityAction2> onFalse;
        
        private string condition;

        /// <summary>
        /// Each branch list is created only when its key is present and stays null otherwise, which
        /// Execute and Initialize check for.
        /// </summary>
        public ConditionalBodyAuraAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            var onTrueValue = keyValue["OnTrue"];
            if (onTrueValue != null)
            {
                onTrue = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrueValue, onTrue, base.context);
            }

            var onFalseValue = keyValue["OnFalse"];
            if (onFalseValue != null)
            {
                onFalse = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalseValue, onFalse, base.context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // The status is checked on every Execute, so the branch can differ from one call to
            // the next.
            if (owner.GetSourceUnit().HasStatus(UnitState2.BodyAuraDamageDouble))
            {
                if (onTrue != null)
                {
                    foreach (var action in onTrue)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (var action in onFalse)
                    {
                        action.Execute(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Passes Initialize on to the actions in both branches, whichever branch Execute later
        /// takes.
        /// </summary>
        public override void Initialize()
        {
            if (onTrue != null)
            {
                foreach (var action in onTrue)
                {
                    action.Initialize();
                }
            }

            if (onFalse != null)
            {
                foreach (var action in onFalse)
                {
                    action.Initialize();
                }
            }
        }
    }
    
    /// <summary>
    /// Same branching as the body-aura variant, but keyed on the ControllMultiplier status of the
    /// source unit.
    /// </summary>
    public sealed class ConditionalControlAbility : AbilityAction2
    {
        private List<AbilityAction2> onTrue;
        private List<AbilityAction2> onFalse;

        private string condition;

        /// <summary>
        /// Branch lists are created only for keys that are present; a missing key leaves its list
        /// null.
        /// </summary>
        public ConditionalControlAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            var onTrueValue = keyValue["OnTrue"];
            if (onTrueValue != null)
            {
                onTrue = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrueValue, onTrue, base.context);
            }

            var onFalseValue = keyValue["OnFalse"];
            if (onFalseValue != null)
            {
                onFalse = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalseValue, onFalse, base.context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // Evaluated on each call; the incoming unit is passed unchanged to the chosen branch.
            if (owner.GetSourceUnit().HasStatus(UnitState2.ControllMultiplier))
            {
                if (onTrue != null)
                {
                    foreach (var action in onTrue)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (var action in onFalse)
                    {
                        action.Execute(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes both branches so either one is ready whenever Execute selects it.
        /// </summary>
        public override void Initialize()
        {
            if (onTrue != null)
            {
                foreach (var action in onTrue)
                {
                    action.Initialize();
                }
            }

            if (onFalse != null)
            {
                foreach (var action in onFalse)
                {
                    action.Initialize();
                }
            }
        }
    }
    
    /// <summary>
    /// Same branching as the body-aura variant, but keyed on the HSExplosion status of the source
    /// unit.
    /// </summary>
    public sealed class ConditionalExplosionAbility : AbilityAction2
    {
        private List<AbilityAction2> onTrue;
        private List<AbilityAction2> onFalse;

        private string condition;

        /// <summary>
        /// A missing OnTrue or OnFalse key leaves that branch null, and Execute then does nothing
        /// for it.
        /// </summary>
        public ConditionalExplosionAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            var onTrueValue = keyValue["OnTrue"];
            if (onTrueValue != null)
            {
                onTrue = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrueValue, onTrue, base.context);
            }

            var onFalseValue = keyValue["OnFalse"];
            if (onFalseValue != null)
            {
                onFalse = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalseValue, onFalse, base.context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // Evaluated on each call against the source unit's current status.
            if (owner.GetSourceUnit().HasStatus(UnitState2.HSExplosion))
            {
                if (onTrue != null)
                {
                    foreach (var action in onTrue)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (var action in onFalse)
                    {
                        action.Execute(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the nested actions of both branches.
        /// </summary>
        public override void Initialize()
        {
            if (onTrue != null)
            {
                foreach (var action in onTrue)
                {
                    action.Initialize();
                }
            }

            if (onFalse != null)
            {
                foreach (var action in onFalse)
                {
                    action.Initialize();
                }
            }
        }
    }
    
    
    /// <summary>
    /// Spawns one configured bullet at the caster's aim point and sends it along a parabola to the
    /// first resolved target. On arrival it plays a projectile sound and runs the OnComplete
    /// actions on the bullet's unit, and creating it raises events on the caster's abilities and
    /// modifiers.
    /// </summary>
    public sealed class ParabolaBulletAbility : AbilityAction2
    {
        private int bulletId;
        private float moveSpeed;
        private int damage;

        private List<AbilityAction2> onComplete;
        
        /// <summary>
        /// OnComplete is optional; without it the bullet only plays its arrival sound.
        /// </summary>
        public ParabolaBulletAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            owner.TryGetInt(keyValue["BulletId"], ref bulletId);
            owner.TryGetFloat(keyValue["MoveSpeed"], ref moveSpeed);
            owner.TryGetInt(keyValue["Damage"], ref damage);
            
            var onCompleteValue = keyValue["OnComplete"];
            if (onCompleteValue != null)
            {
                onComplete = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onCompleteValue, onComplete, base.context);
            }
        }
        
        public override void Execute(Unit2 unit = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, base.targetData, base.owner, base.context, unit);
            // With no targets nothing is spawned, and the pooled list is released before
            // returning.
            if (targets.Count < 1)
            {
	            Utils.ListPool<AbilityTarget>.Release(targets);
                return;
            }

            // Only the first resolved target is used; any further targets are ignored.
            var target = targets[0];
            var caster = base.context.GetCasterUnit();
            var model = caster.GetSceneComponent<ModelCmp>();

            var bulletData = ConfigManager.Instance.GetBulletData(bulletId);
            // Spawns at the caster model's aim transform, on the caster's team.
            var controller = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, caster.Team, model.AimTransform.position);
            controller.Owner = caster;

            var bullet = controller.GetComponent<BulletCmp>();
            bullet.Damage = damage;
            
            // Offset from the spawn point to the target, which the parabola move and the facing
            // check below both use.
            var offset = (UnityEngine.Vector3) target.GetPosition() - controller.transform.position;
            var distance = offset.magnitude;

            // Flight time is distance divided by speed. For example, 6 units at speed 3 gives 2
            // seconds, which also becomes the bullet's lifetime. A moveSpeed of 0 makes this
            // infinite for any positive distance, through float division.
            var duration = distance / moveSpeed;
            controller.GetComponent<LifeTimeCmp>().Life = duration;
            var parabola = controller.GetComponent<ParabolaMove>();
            // The arrived flag is not read. The callback plays the sound at the bullet's current
            // position and runs OnComplete with the bullet's own unit data as the target.
            parabola.Move(offset, distance, duration, arrived => {
                Singleton<SoundManager>.Instance.PlayProjectile(bulletId, parabola.transform.position);

                if (onComplete != null)
                {
                    foreach (var action in onComplete)
                    {
                        action.Execute(controller.Data);
                    }
                }
            });

            var circularMove = controller.GetComponent<CircularMove>();
            if (circularMove)
            {
                // True when the target lies to the right of the spawn point.
                circularMove.SetDirection(offset.x > 0);
            }

            // Started after the movement callback and facing are set up, then the creation events
            // are raised.
            bullet.StartLife();
            RaiseBulletCreated(controller.Data);
            
            Utils.ListPool<AbilityTarget>.Release(targets);
        }
    
        /// <summary>
        /// Raises Ability09 on every caster ability and TokenSierra on every caster modifier, all
        /// with the same pooled args. After that it enables the bullet's ordinal modifiers, so
        /// modifiers a listener adds during the event are included. The args go back to the pool
        /// afterwards, so handlers must not keep them.
        /// </summary>
        private void RaiseBulletCreated(Unit2 bulletUnit)
        {
            var eventArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(bulletUnit);
            
            var caster = base.context.GetCasterUnit();
            caster.GetSceneComponent<AbilityCmp>().ForEach(ability =>
            {
	            ability.RaiseEvent(Abilities2.Ability09, eventArgs);
            });
            
            caster.GetSceneComponent<UnitModifierCmp>().ForEach(modifier =>
            {
                modifier.RaiseEvent(ModifierTokens.TokenSierra, eventArgs);
            });
            bulletUnit.GetSceneComponent<UnitModifierCmp>().EnableOrdinalModifier();
            
            Utils.ObjectPool<UnitEventArgs>.Release(eventArgs);
        }

        /// <summary>
        /// Prepares the nested OnComplete actions.
        /// </summary>
        public override void Initialize()
        {
            if (onComplete != null)
            {
                foreach (var action in onComplete)
                {
                    action.Initialize();
                }
            }
        }
    }
    
    /// <summary>
    /// Plays a named animation on each resolved target. It uses the target's state machine when
    /// there is one, and otherwise calls the Spine model directly. Animation events run the OnEvent
    /// actions and completion runs the OnComplete actions, both with the unit passed to Execute
    /// rather than with the animated target.
    /// </summary>
    public sealed class AnimationAbility : AbilityAction2
    {
        private string animationName;
        /// <summary>
        /// Passed unchanged to the animation call, so -1 is what is sent when no Duration is
        /// configured.
        /// </summary>
        private float duration = -1f;
        private bool loop = false;
        
        private List<AbilityAction2> onComplete;
        private List<AbilityAction2> onEvent;

        public AnimationAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            // The animation name is read from `data` by indexer, unlike the other settings, which
            // go through the TryGet helpers.
            animationName = data["Animation"].Value;
            owner.TryGetFloat(keyValue["Duration"], ref duration);
            owner.TryGetBool(keyValue["Loop"], ref loop);
            
            var onCompleteValue = keyValue["OnComplete"];
            if (onCompleteValue != null)
            {
                onComplete = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onCompleteValue, onComplete, base.context);
            }
            
            var onEventValue = keyValue["OnEvent"];
            if (onEventValue != null)
            {
                onEvent = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onEventValue, onEvent, base.context);
            }
        }
        
        public override void Execute(Unit2 unit = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, base.targetData, base.owner, base.context, unit);
            foreach (var target in targets)
            {
                var stateMachine = target.TargetUnit.GetSceneComponent<StateMachineCmp>();
                // Unity object truth test. A target with a state machine gets the animation as an
                // AbilityAction event carrying both callbacks, so the state machine controls
                // playback.
                if(stateMachine)
                    stateMachine.HandleEvent(StateEvent2.AbilityAction, new AnimationEventData(animationName, duration, completed => OnAnimationComplete(completed, unit), () => OnAnimationEvent(unit), loop));
                else
                    target.TargetUnit.GetSceneComponent<ModelSpineCmp>().PlayAbilityAnimation(animationName, duration, ()=> OnAnimationEvent(unit), loop).Then(completed => OnAnimationComplete(completed, unit));
            }
            Utils.ListPool<AbilityTarget>.Release(targets);
        }

        /// <summary>
        /// The completed flag is ignored, so OnComplete runs whatever value the animation reports.
        /// </summary>
        private void OnAnimationComplete(bool completed, Unit2 unit)
        {
            if (onComplete != null)
            {
                foreach (var action in onComplete)
                {
                    action.Execute(unit);
                }
            }
        }
        
        /// <summary>
        /// Called for animation events. It may fire before OnComplete runs.
        /// </summary>
        private void OnAnimationEvent(Unit2 unit)
        {
            if (onEvent != null)
            {
                foreach (var action in onEvent)
                {
                    action.Execute(unit);
                }
            }
        }

        /// <summary>
        /// Initializes both nested lists so the callbacks can run their actions.
        /// </summary>
        public override void Initialize()
        {
            if (onComplete != null)
            {
                foreach (var action in onComplete)
                {
	                action.Initialize();
                }
            }

            if (onEvent != null)
            {
                foreach (var action in onEvent)
                {
	                action.Initialize();
                }
            }
        }
    }

    /// <summary>
    /// For each resolved unit target that is a bullet, plays the projectile explosion sound chosen
    /// by the bullet's Rank at the bullet's position. Point targets and non-bullet units are
    /// skipped.
    /// </summary>
    public class BulletEffectAbility : AbilityAction2
    {
        public BulletEffectAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
        }

        public override void Execute(Unit2 unit = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, base.targetData, base.owner, base.context, unit);
            foreach (var target in targets)
            {
                if (target.Kind == AbilityTarget.TargetKind.Unit)
                {
                    var targetUnit = target.TargetUnit;
                    if (targetUnit.Kind == UnitKind2.Bullet)
                    {
	                    Singleton<SoundManager>.Instance.PlayProjectileExplode(targetUnit.Rank, targetUnit.GetController().transform.position);
                    }
                }
            }
            Utils.ListPool<AbilityTarget>.Release(targets);
        }
    }

    /// <summary>
    /// Plays the configured Spine animation on every resolved target without waiting for it to
    /// finish.
    /// </summary>
    public sealed class SpineAnimationAbility : AbilityAction2
    {
        private string animationName;

        public SpineAnimationAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            animationName = data["Animation"].Value;
        }
        
        public override void Execute(Unit2 unit = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, base.targetData, base.owner, base.context, unit);
            foreach (var target in targets)
            {
	            // No completion is awaited here, and nothing follows the call.
	            target.TargetUnit.GetSceneComponent<ModelSpineCmp>().PlayAnimationNoPromise(animationName, true, true);
            }
            Utils.ListPool<AbilityTarget>.Release(targets);
        }
    }

    /// <summary>
    /// Plays one configured sound at a point resolved from the "Center" entry, through the sound
    /// manager's throttled playback.
    /// </summary>
    public sealed class PlaySoundAbility : AbilityAction2
    {
        private int soundId;
        private bool playOnce;

        public PlaySoundAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            owner.TryGetInt(keyValue["SoundId"], ref soundId);
            // The "One" key sets the playOnce flag that is passed to PlayThrottled.
            owner.TryGetBool(keyValue["One"], ref playOnce);
        }
        
        public override void Execute(Unit2 unit = null)
        {
            // The point is resolved on every call, so it can follow the incoming unit or the
            // context.
            var center = TargetResolver.ResolvePoint(data["Center"], base.context, unit);
            Singleton<SoundManager>.Instance.PlayThrottled(soundId, center, playOnce);
        }
    }

    /// <summary>
    /// Rolls a percentage on each Execute and runs the OnSuccess actions on a hit, or the OnFailure
    /// actions otherwise. Either list may be absent.
    /// </summary>
    public sealed class ChanceAbility : AbilityAction2
    {
        private int chance;
        private List<AbilityAction2> onSuccess;
        private List<AbilityAction2> onFailure;

        public ChanceAbility(string name, KVLib.KeyValue keyValue, AbilityBase ability) : base(name, keyValue, ability)
        {
            // Chance is a percentage; it starts at 0 when the key is missing, and a 0 never
            // succeeds.
            owner.TryGetInt(keyValue["Chance"], ref chance);

            var onSuccessValue = keyValue["OnSuccess"];
            if (onSuccessValue != null)
            {
                onSuccess = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onSuccessValue, onSuccess, base.context);
            }

            var onFailureValue = keyValue["OnFailure"];
            if (onFailureValue != null)
            {
                onFailure = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFailureValue, onFailure, base.context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
	        // The integer Range excludes its upper bound, so the roll is 1 to 100. A chance of 30
	        // succeeds on 30 of the 100 values; 0 or less always fails, and 100 or more always
	        // succeeds.
	        if (UnityEngine.Random.Range(1, 101) <= chance)
            {
                if (onSuccess != null)
                {
                    foreach (var action in onSuccess)
                    {
	                    action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFailure != null)
                {
                    foreach (var action in onFailure)
                    {
	                    action.Execute(unit);
                    }
                }
            }
        }
        
        /// <summary>
        /// Initializes both outcome lists regardless of which one a later roll selects.
        /// </summary>
        public override void Initialize()
        {
            if (onSuccess != null)
            {
                foreach (var action in onSuccess)
                {
	                action.Initialize();
                }
            }

            if (onFailure != null)
            {
                foreach (var action in onFailure)
                {
	                action.Initialize();
                }
            }
        }
    }
}
