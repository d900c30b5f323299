/*
 * Drives a Spine-based unit model by forwarding playback, tint, flip, rotation and gun shake or
 * recoil requests to a child AnimationController. Before reaching the driver, animation names pass
 * through an optional AnimNameMapperCmp. Awake wires in sibling components: modifier attribute
 * changes retint the model, and aim target events lock movement so that Update keeps the model
 * facing the target instead of following Move. Playback methods return promises that settle when
 * the driver reports the clip done. Ability animations can be fitted to a requested duration,
 * either by scaling time or by repeating the clip. AnimationDriver is found in Awake and found
 * again by ChangeModel when the model kind matches, and the forwarding calls use it without null
 * checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Promises;
using Rebellion.Abilities;
using Rebellion.Item;
using Spine.Unity;

namespace Rebellion
{
    public class ModelSpineCmp : ModelCmp, IHeroVisual
    {
        /// <summary>
        /// Default animation names; each playback method passes them through ResolveAnimationName,
        /// so a mapper on the model can substitute its own clip names.
        /// </summary>
        public const string SPAWN = "fuhuo";
        public const string IDLE = "idle";
        public const string ATTACK = "attack";
        public const string MOVE = "move";
        public const string HURT = "hurt";
        /// <summary>
        /// PlayHurtAnimation checks this name with HasAnimation directly, without passing it
        /// through the name mapper.
        /// </summary>
        public const string HEAVY_HURT = "hurt2";
        public const string DIE = "die";
        public const string SLEEP = "sleep";
        public const string WAKE = "wake";

	    /// <summary>
	    /// Raised only from Flip, and only when the driver reports that the facing actually
	    /// changed; it carries the driver's new flip state.
	    /// </summary>
	    public event Action<bool> FlipChanged;
	    public bool EnableSmoothHide = true;

        protected bool IsMovementLocked;
        /// <summary>
        /// The setter refuses to lock while no aim target is held and forces the flag to false.
        /// Update only steers toward Target, so a lock without a target would just make Move ignore
        /// input.
        /// </summary>
        public bool MovementLocked
        {
            get { return IsMovementLocked; }
            set
            {
                if (Target == null)
                {
                    IsMovementLocked = false;
                    return;
                }

                IsMovementLocked = value;
            }
        }

        /// <summary>
        /// Set by AimFindTarget and cleared by AimLoseTarget; Update aims at the centre of its
        /// BodyBounds.
        /// </summary>
        protected Unit2 Target;
        
        protected AnimationController AnimationDriver;
        private AnimNameMapperCmp m_NameMapper;
        private bool m_UseNameMapper;
        
        private int m_AnimationTracker;
        private StackCmp m_StackCmp;
        /// <summary>
        /// BoneFollower on the model's child named "Right"; the gun shake methods call its
        /// LateUpdate so the attached object follows the shaken bone within the same frame.
        /// </summary>
        protected BoneFollower rightHandFollower;

        protected override void Awake()
        {
            base.Awake();

            if (ModelObject)
            {
                // The "Right" child is optional; without it rightHandFollower stays null and the
                // shake methods skip the follower update.
                Transform sockCanvas = ModelObject.transform.Find("Right");
                
                if (sockCanvas)
                {
                    rightHandFollower = sockCanvas.GetComponent<BoneFollower>();
                }
            }

            AnimationDriver = GetComponentInChildren<AnimationController>();

            var unitModifierCmp = GetComponent<UnitModifierCmp>();

            if (unitModifierCmp)
            {
                // Each attribute change picks a tint from the currently active modifier attribute,
                // e.g. Fire gives (1, 0.1, 0.1). An attribute not listed in the switch leaves the
                // current tint unchanged.
                unitModifierCmp.AttributesChanged += () =>
                {
                    switch (unitModifierCmp.ActiveModifierAttribute())
                    {
                        case AbilityAttribute.None:
                            Tint(Color.white);
                            break;
                        case AbilityAttribute.Fire:
                            Tint(new Color(1f, 0.1f, 0.1f));
                            break;
                        case AbilityAttribute.Ice:
                            Tint(new Color(0.1f, 0.4f, 0.8f));
                            break;
                        case AbilityAttribute.Poison:
                            Tint(new Color(0.1f, 1f, 0.1f));
                            break;
                    }
                };
            }

            var aimTarget = GetComponent<AimTargetCmp>();
            
            if (aimTarget)
            {
                // Target acquisition and loss toggle the movement lock directly, bypassing the
                // MovementLocked setter.
                aimTarget.FindTargetEvent += AimFindTarget;
                aimTarget.LoseTargetEvent += AimLoseTarget;
            }

            m_StackCmp = GetComponent<StackCmp>();
			m_NameMapper = GetComponentInChildren<AnimNameMapperCmp>();
            // Cached once here, so ResolveAnimationName only needs a bool test to decide whether
            // to use the mapper.
            m_UseNameMapper = m_NameMapper != null;
            CurrentModelKind = ModelKind.Spine;
		}

        public sealed override void OnDead(Unit2 sender, Unit2 source)
        {
            // Unpauses the driver first, so a model frozen by a stun in OnStateUpdate can animate
            // again. The lock flag is then cleared directly, without going through the setter.
            AnimationDriver.Pause(false);
            base.OnDead(sender, source);
            IsMovementLocked = false;
        }

        public sealed override void OnDestroyed(Unit2 sender, bool destroyedByRemovingC2Script)
        {
            base.OnDestroyed(sender, destroyedByRemovingC2Script);
            // Clears any attribute tint and colour change, then puts the object back on the unit
            // layer.
            ResetColor();
            gameObject.layer = GameLayers.UnitLayer;
        }

        public void SetMovementDirection(Vector2 direction)
        {
            AnimationDriver.SetMovementDirection(direction);
        }

        public sealed override void SwitchWeapon(WeaponItem baseWeapon)
        {
            AnimationDriver.ChangeAttachedHand((HandSide)baseWeapon.WeaponData.AttachedHand);
        }

        public override IPromise<bool> PlaySpawnAnimation()
        {
            // With a SpawnBin assigned, the base class handles spawning and no damage immunity is
            // applied here.
            if (SpawnBin != null)
            {
                return base.PlaySpawnAnimation();
            }

            // Immunity is set before the spawn clip starts and is cleared once the clip's promise
            // resolves, whatever its bool result.
            controller.SetState(UnitState2.DamageImmue);
            return AnimationDriver.PlayAnimationWithPromise(ResolveAnimationName(SPAWN)).Then((success) =>
            {
                controller.ResetState(UnitState2.DamageImmue);
            });
        }

        protected override IPromise<bool> PlayDeathAnimation(float delay)
        {
            // Waits for both the Spine death clip and the base death sequence, then resolves true.
            return Promise2<bool>.All(AnimationDriver.PlayAnimationWithPromise(ResolveAnimationName(DIE)), base.PlayDeathAnimation(delay)).Then(x => Promise2<bool>.Resolved(true));
        }
        
        public IPromise<bool> SmoothHide(float duration)
        {
            // A zero or negative duration sets alpha to 0 at once and returns an already resolved
            // promise. This path leaves the shadow and effect containers as they are.
            if (duration <= 0)
            {
                Color spriteColor =  AnimationDriver.GetTint();
                spriteColor.a = 0;
                AnimationDriver.SetTint(spriteColor);
                return Promise2<bool>.Resolved(true);
            }
            else
            {
                var promise = new Promise2<bool>();
                float alpha = 1f;
                if (ShadowObject)
                {
                    ShadowObject.SetActive(false);
                }

                // Tweens alpha from 1 down to 0, whatever the current alpha. Each step re-reads
                // the current tint so that only alpha changes and any colour tint is kept.
                DOTween.To((val) =>
                {
                    alpha = val;
                    Color spriteColor = AnimationDriver.GetTint();
                    spriteColor.a = alpha;
                    AnimationDriver.SetTint(spriteColor);
                }, () => alpha, 0f, duration).OnComplete(() => { promise.Resolve(true); });

                // The effect containers are hidden at the start of the fade, not when it
                // completes.
                if (BodyEffectContainer)
                {
                    BodyEffectContainer.SetActive(false);
                }

                if (effectContainer)
                {
                    effectContainer.SetActive(false);
                }
                
                return promise;
            }
        }

        public IPromise<bool> SmoothShow(float duration)
        {
            // A zero or negative duration sets alpha to 1 at once, with the same immediate
            // resolution as SmoothHide.
            if (duration <= 0)
            {
                Color spriteColor =  AnimationDriver.GetTint();
                spriteColor.a = 1;
                AnimationDriver.SetTint(spriteColor);
                return Promise2<bool>.Resolved(true);
            }
            else
            {
                var promise = new Promise2<bool>();
                float alpha = 0;

                if (ShadowObject)
                {
                    ShadowObject.SetActive(true);
                }

                // Mirror of SmoothHide: alpha goes from 0 up to 1, and the shadow and effects are
                // shown when the fade starts.
                DOTween.To((val) =>
                {
                    alpha = val;
                    Color spriteColor = AnimationDriver.GetTint();
                    spriteColor.a = alpha;
                    AnimationDriver.SetTint(spriteColor);
                }, () => alpha, 1f, duration).OnComplete(() => { promise.Resolve(true); });
                
                if (BodyEffectContainer)
                {
                    BodyEffectContainer.SetActive(true);
                }

                if (effectContainer)
                {
                    effectContainer.SetActive(true);
                }
                
                return promise;
            }
        }

        public IPromise<bool> PlayHurtAnimation(bool heavyHurt = false)
        {
            bool playHeavyHurt = false;

            // The heavy variant plays if the caller asks for it, or if the model has that clip and
            // the StackCmp reports a full stack. Both variants play with forceStop false.
            if (heavyHurt)
            {
                playHeavyHurt = true;
            }
            else if (AnimationDriver.HasAnimation(HEAVY_HURT) && m_StackCmp)
            {
                playHeavyHurt = m_StackCmp.IsMaxStack();
            }

            if (playHeavyHurt)
            {
                return PlayAnimation(HEAVY_HURT, forceStop: false);
            }
            else
            {
                return PlayAnimation(HURT, forceStop: false);
            }
        }

        protected string ResolveAnimationName(string name)
        {
            if (!m_UseNameMapper)
            {
                return name;
            }
            
            // When the mapper has no entry it returns null, and the requested name is used as it
            // stands.
            return m_NameMapper.GetMappedName(name) ?? name;
        }

        public AnimationController.AnimationInfo GetAnimationInfo(string name)
        {
            return AnimationDriver.GetAnimationInfo(name);
        }

        public virtual IPromise<bool> PlayAnimation(string name, bool forceStop, bool enableFlip = true)
        {
			return AnimationDriver.PlayAnimationWithPromise(ResolveAnimationName(name), forceStop);
		}

        public virtual void PlayAnimationNoPromise(string name, bool forceStop, bool enableFlip = true)
        {
            AnimationDriver.PlayAnimation(ResolveAnimationName(name), forceStop);
        }
        
        public virtual IPromise<bool> PlayAnimationWithEvent(string animName, Action callback, bool invokeAfterComplete = true, float timeScale = 1f, bool enableFlip = true)
        {
            var eventReceived = false;
            // The callback runs on every event the clip fires, and eventReceived records that at
            // least one arrived.
            return AnimationDriver.PlayAnimationWithEvent(ResolveAnimationName(animName), (_) =>
            {
                eventReceived = true;
                callback?.Invoke();
            }, timeScale: timeScale).Then((complete) =>
                {
                    // If the driver reports the clip did not complete, no fallback callback is
                    // made.
                    if (!complete)
                    {
                        return;
                    }

                    if (invokeAfterComplete)
                    {
                        // A completed clip that fired no event still calls the callback once, so
                        // callers relying on it are not left waiting.
                        if (!eventReceived)
                        {
                            callback?.Invoke();
                        }
                    }
                });
        }
        
        public virtual IPromise<bool> PlayAnimationWithEventName(string animName, Action<string> callback, bool invokeAfterComplete = true, float timeScale = 1f, bool enableFlip = true)
        {
            var eventReceived = false;
            
            return AnimationDriver.PlayAnimationWithEvent(ResolveAnimationName(animName), (name) =>
            {
                eventReceived = true;
                
                // Same flow as PlayAnimationWithEvent, but the event name is passed on. The
                // fallback call after completion passes null instead.
                callback?.Invoke(name);
            }, timeScale: timeScale).Then((complete) =>
            {
                if (!complete)
                {
                    return;
                }

                if (invokeAfterComplete)
                {
                    if (!eventReceived)
                    {
                        callback?.Invoke(null);
                    }
                }
            });
        }

        public virtual List<Spine.TrackEntry> PlayAnimationRetTrack(string name, float timeScale = 1f, bool enableFlip = true, bool forceStop = false)
        {
            // Wraps the single track entry from the driver in a list.
            return new List<Spine.TrackEntry>()
            {
                 AnimationDriver.PlayAnimation(ResolveAnimationName(name), forceStop, timeScale)
            };
        }

        public virtual IPromise<bool> PlayAbilityAnimation(string name, float duration, Action callback = null, bool isLoop = false, bool enableFlip = true)
        {
            // Flipping is disabled under this animation's name for the whole ability and
            // re-enabled when the returned promise resolves.
            ToggleFlip(name, false);
            
            float timeScale = 1f;
            int loopCount = 1;
            var remainingDuration = 0f;
            
            // The clip length used here comes from the mapped name; it drives both time scaling
            // and loop counting.
            var animationInfo = GetAnimationInfo(ResolveAnimationName(name));

            if (duration > 0)
            {
                if (!isLoop)
                {
                    // Stretches one play to fill the duration, e.g. a 1.2 s clip asked to last 0.6
                    // s gets timeScale 2. A duration of zero or less keeps timeScale 1 and plays
                    // once.
                    timeScale = animationInfo.duration / duration;
                }
                else
                {
                    // Whole repeats plus a leftover, e.g. 2.5 s with a 1 s clip gives 2 loops and
                    // 0.5 s remaining. A duration shorter than the clip gives loopCount 0, which
                    // falls to the single-play branch with looping on.
                    loopCount = (int)(duration / animationInfo.duration);
                    remainingDuration = (float)(duration % animationInfo.duration);
                }
            }

            if (loopCount > 1)
            {
                var promise = new Promise2<bool>();

                string mappedName = ResolveAnimationName(name);

                // Factories rather than started plays, so Promise.Sequence begins each play only
                // after the previous one resolves.
                var promises = new Func<IPromise2>[loopCount];

                for (int i = 0; i < loopCount; i++)
                {
                    promises[i] = () =>
                    {
                        var p = new Promise();
                        
                        AnimationDriver.PlayAnimationWithEvent(mappedName,
                            (_) => { callback?.Invoke(); }, timeScale: timeScale).Done((_) => { p.Resolve(); });
                        
                        return p;
                    };
                }

                Promise.Sequence(promises).Done(() =>
                {
                    // With no leftover time, the ability ends as soon as the last loop finishes.
                    if (Mathf.Approximately(remainingDuration, 0))
                    {
                        ToggleFlip(name, true);
                        promise.Resolve(true);
                    }
                    else
                    {
                        // For the leftover time the clip is started once more, but it is not
                        // awaited. A coroutine timer of remainingDuration seconds settles the
                        // promise instead.
                        AnimationDriver.PlayAnimationWithEvent(mappedName,
                            (_) => { callback?.Invoke(); }, timeScale: timeScale);

                        StartCoroutine(PlayAbilityAnimation(remainingDuration, () =>
                        {
                            ToggleFlip(name, true);
                            promise.Resolve(true);
                        }));
                    }
                });
                
                return promise;
            }
            else
            {
                // Handles loopCount of 0 or 1. The driver loops the clip itself when isLoop is
                // set, and flipping is re-enabled once its promise resolves.
                return AnimationDriver.PlayAnimationWithEvent(ResolveAnimationName(name), (_) => { callback?.Invoke(); }, isLoop, timeScale).Then((_) =>
                {
                    ToggleFlip(name, true);
                });
            }
        }

        public void GunAction(int action, float percentage, float time)
        {
            // Action 0 shakes and action 1 recoils; any other value does nothing.
            switch (action)
            {
                case 0:
                    ShakeGun(percentage, time);
                    break;
                case 1:
                    RecoilGun(percentage, time);
                    break;
            }    
        }

        public void ShakeGun(float minDistancePercentage, float time)
        {
            // Shake amounts below 0.1 are ignored.
            if (minDistancePercentage < 0.1f)
            {
                return;
            }
            
            AnimationDriver.Shake(minDistancePercentage, time);
            if (rightHandFollower)
            {
                // Forces the hand follower to match the shaken bone now rather than waiting for
                // its own LateUpdate.
                rightHandFollower.LateUpdate();
            }
        }
        
        public void StopShakeGun()
        {
            AnimationDriver.StopShake();
            if (rightHandFollower)
            {
                rightHandFollower.LateUpdate();
            }
        }

        public void RecoilGun(float zPercentage, float time)
        {
            // Recoil amounts below 0.01 are ignored.
            if (zPercentage < 0.01f)
            {
                return;
            }
            
            AnimationDriver.Recoil(zPercentage, time);
        }

        public void StopRecoilGun()
        {
            AnimationDriver.StopRecoil();
        }
        
        public override void ChangeColor(Color color, float duration)
        {
            AnimationDriver.ChangeColor(duration, color);
        }

        public virtual void Tint(Color color)
        {
            AnimationDriver.SetTint(color);
        }

        public Color GetTint()
        {
            return AnimationDriver.GetTint();
        }
        
        public virtual void ResetColor()
        {
            // Tint is reset to white first, then the driver's own colour state is reset.
            AnimationDriver.SetTint(Color.white);
            AnimationDriver.ResetColor();
        }

        public void Move(Vector2 direction)
        {
            // While locked onto a target, Update controls facing and movement input is ignored.
            if (IsMovementLocked) return;
   
            Rotate(direction);
            Flip(direction);
        }
		
		private void AimFindTarget(Unit2 target) 
		{
            Target = target;
			IsMovementLocked = true;
		}
		
		private void AimLoseTarget(Unit2 target) 
		{
            Target = null;
			IsMovementLocked = false;
		}

		private void Update()
		{
			// Runs every frame while locked and not paused. It aims from BasePivot to the target's
			// body centre; the Vector3 difference becomes a Vector2 when passed to Flip and
			// Rotate.
			if (IsMovementLocked && !GameRoot.GameState.IsPaused && Target != null)
			{
				var direction = Target.GetSceneComponent<ModelCmp>().BodyBounds.center - BasePivot.transform.position;
				var normalizedDirection = direction.normalized;
                
				Flip(normalizedDirection);
                Rotate(normalizedDirection);
			}
		}
        
        public sealed override bool Rotate(Vector2 direction)
        {
            // The driver is only rotated when the base class accepts the rotation; otherwise false
            // is returned and the driver is untouched.
            if (!base.Rotate(direction))
            {
                return false;
            }

            AnimationDriver.Rotate(direction);
            return true;
        }

        public sealed override bool Flip(Vector2 direction)
        {
            // A rejected flip returns false before the driver is touched. An accepted flip returns
            // true even when the driver reports no change.
            if (!base.Flip(direction))
            {
                return false;
            }

            if (AnimationDriver.Flip(direction))
            {
                FlipChanged?.Invoke(AnimationDriver.GetFlip());
            }

            return true;
        }
        
        public override bool GetFlip()
        {
            return AnimationDriver.GetFlip();
        }

        public virtual void OnStateUpdate(UnitState2 type)
        {
            // The type is a bit mask of changed states. Only a change in the Stun bit matters
            // here, and the actual stun state is read back from the controller.
            if ((type & UnitState2.Stun) != 0)
            {
                bool isStun = controller.HasState(UnitState2.Stun);
                // While stunned, animation is paused and flip and rotation are disabled under the
                // "stun" key; they are re-enabled when the stun clears.
                AnimationDriver.Pause(isStun);
                ToggleFlip("stun", !isStun);
                ToggleRotation("stun", !isStun);
            }
        }

        public override void ChangeModel(GameObject modelPrefab, ModelKind modelType)
        {
            base.ChangeModel(modelPrefab, modelType);

            // The driver is only looked up again when the active model kind matches the requested
            // one after the base swap.
            if (CurrentModelKind == modelType)
            {
                AnimationDriver = GetComponentInChildren<AnimationController>();
            }
        }

        public void StopAnimation()
        {
            AnimationDriver.ClearTracks();
        }

        public void SetTimeScale(float timeScale)
        {
            AnimationDriver.SetTimeScale(timeScale);
        }
        
        /// <summary>
        /// Helper coroutine for PlayAbilityAnimation's leftover time: it waits the delay, then
        /// calls the callback, which must not be null.
        /// </summary>
        private IEnumerator PlayAbilityAnimation(float delay, Action callback)
        {
            yield return new WaitForSeconds(delay);
            callback();
        }
    }
}
