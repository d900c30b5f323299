/*
 * Hero Spine visuals built on ModelSpineCmp. Animation, color and tint calls on the body are
 * mirrored to an optional leg AnimationController, and color and tint also go to a second
 * controller under Model/Left while a sword is equipped. Update handles aiming: against a target
 * it turns toward the target's body centre, and in custom-attack mode it steers AimDirection from
 * GameController.shootDir and shows or hides a pooled laser indicator. Spawning plays SPAWN, whose
 * event knocks nearby enemies back and emits a shockwave. Death plays DIE and then a pooled tomb
 * effect, whose end resolves the returned promise; that tomb is despawned on the next spawn.
 * Inventory is a small item list with a slot index.
 */
using System;
using System.Collections.Generic;
using Promises;
using Rebellion.Abilities;
using UnityEngine;


namespace Rebellion
{
    /// <summary>
    /// 英雄模型动画组件
    /// </summary>
    public sealed class HeroModelSpineCmp : ModelSpineCmp, IHeroVisual
    {
        /// <summary>
        /// Set only when a Model/Leg child exists; every use is guarded by m_HasLeg.
        /// </summary>
        private AnimationController m_Anicontroller;
        /// <summary>
        /// Non-null only while the current weapon is a Sword (see OnUpdateWeapon), so color and
        /// tint calls skip it otherwise.
        /// </summary>
        private AnimationController m_Anicontroller2;
        private bool m_HasLeg;
        private Transform m_RotateCenter;
        /// <summary>
        /// Spawned from the pool on the first attack and reused for every later one.
        /// </summary>
        private LaserIndicator laserShow;

        #region Unity Funcs
        protected override void Awake()
        {
            base.Awake();
            m_RotateCenter = transform.Find("Model/SwordRotateCenter");
            // Falls back to BasePivot when the model has no SwordRotateCenter child.
            if(!m_RotateCenter)
            {
                m_RotateCenter = BasePivot;
            }

            var cTrans = transform.Find("Model/Leg");
            m_HasLeg = cTrans != null;
            if (m_HasLeg)
            {
                m_Anicontroller = cTrans.GetComponentInChildren<AnimationController>();
            }

            m_posL = transform.Find("Model/Left");

            mHeroWeaponCmp = GetComponent<HeroWeaponCmp>();
            
            // Every weapon change re-evaluates which second controller, if any, receives color and
            // tint.
            mHeroWeaponCmp.OnWeaponChanged +=OnUpdateWeapon;
        }

        public override Transform BasePivotTransform
        {
            get
            {
                return BasePivot;
            }
        }

        Transform m_posL;
        void OnUpdateWeapon(Item.WeaponItem pWeapCfg)
        {
            var fBehavior = (Behaviour)ModelObject.GetComponent<UnityEngine.Rendering.SortingGroup>();
            // Switching the SortingGroup off and on in one call leaves it enabled; the toggle only
            // re-applies it after the weapon swap.
            fBehavior.enabled = false;
            fBehavior.enabled = true;

            if (pWeapCfg.WeaponKind == Item.WeaponKind.Sword)
            {
                m_Anicontroller2 = m_posL.GetComponentInChildren<AnimationController>();
            }
            else
            {
                m_Anicontroller2 = null;
            }
        }
        HeroWeaponCmp mHeroWeaponCmp;

        private void Update()
        {
            if (IsMovementLocked && !controller.Data.IsActive)
            {
                // The target's body-bounds centre is used rather than its root. The direction is
                // measured from the base pivot and normalized before flipping and rotating.
                Vector3 target3 = Target.GetSceneComponent<ModelCmp>().BodyBounds.center;
                Vector2 target = (target3 - BasePivotTransform.transform.position).normalized;
                Flip(target);
                Rotate(target);

                if(rightHandFollower != null)
                {
                    Vector2 secTarget = (target3 - AimTransform.transform.position).normalized;
                    // Both vectors have unit length, so a dot of at least 0.5 means they are
                    // within 60 degrees. Pivot direction (1,0) with aim-point direction (0.8,0.6)
                    // gives 0.8, so the aim-point direction is used. With (0,1) the dot is 0, so
                    // the pivot direction is used instead.
                    if (Vector2.Dot(target, secTarget) >= 0.5f)
                    {
                        AimDirection = secTarget;
                    }
                    else
                    {
                        AimDirection = target;
                    }


                    {



                        // In custom-attack mode hasLockTarget tells HeroInputCmp to stop writing
                        // shootDir from movement. While attacking, shootDir replaces the automatic
                        // aim chosen above.
                        if (GameController.customAttack)
                        {
                            GameController.hasLockTarget = true;
                            if (GameController.inAttacking)
                            {
                                Vector2 dir = GameController.shootDir.normalized;
                                AimDirection = dir;

                                // enableAttackDir decides whether the laser is shown and the body
                                // turned along shootDir; otherwise the laser is hidden.
                                if (GameController.enableAttackDir)
                                {
                                    attack(dir);

                                    Flip(dir);
                                    Rotate(dir);
                                }
                                else
                                {
                                    attackStop();
                                }
                            }
                            else
                            {
                                attackStop();
                            }
                        }
                    }

                }
            }
            else
            {
                {
                    // With no target the aim is cleared first. Custom-attack mode may then set it
                    // from shootDir, and hasLockTarget is cleared so HeroInputCmp resumes updating
                    // shootDir.
                    AimDirection = Vector2.zero;

                    if(rightHandFollower != null && GameController.customAttack)
                    {
                        GameController.hasLockTarget = false;
                        if(GameController.inAttacking)
                        {
                            Vector2 dir = GameController.shootDir.normalized;
                            AimDirection = dir;
                            if (GameController.enableAttackDir)
                            {
                                attack(dir);
                                Flip(dir);
                                Rotate(dir);
                            }
                            else
                            {
                                attackStop();
                            }
                        }
                        else
                        {
                            attackStop();
                        }
                    }



                }
            }
        }
        #endregion

        /// <summary>
        /// Uses the weapon in slot 0 for the laser's width and length. The first call registers a
        /// TrashMan recycle bin for the prefab path if none exists, then spawns and caches the
        /// indicator.
        /// </summary>
        private void attack(Vector2 dir)
        {
            var weapon = mHeroWeaponCmp.GetWeapon(0);

            if (laserShow == null)
            {
                var path = "weapon/LaserIndicator_weapon";
                var prefab = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path);
                if (TrashMan.recycleBinForGameObjectName(path) == null)
                {
                    TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
                }
                var go = TrashMan.spawn(path, default(Vector3), default(Quaternion));
                laserShow = go.GetComponent<LaserIndicator>();
            }

            laserShow.transform.position = AimTransform.position;
            // Atan2 gives the angle of dir in degrees about Z; for example, (0,1) gives 90 and
            // (-1,0) gives 180.
            laserShow.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            laserShow.SetWidth(weapon.WeaponData.ShowWidth, weapon.WeaponData.ShowWidth);
            laserShow.Show(weapon.WeaponData.ShowLen);
        }

        /// <summary>
        /// Does nothing if no attack has spawned the indicator yet.
        /// </summary>
        private void attackStop()
        {
            if (laserShow != null)
            {
                laserShow.Hide();
            }
        }

        public override Promises.IPromise<bool> PlaySpawnAnimation()
        {
            // Clears the tomb left by an earlier death before the respawn animation plays.
            if (tombVfx)
            {
                TrashMan.despawn(tombVfx);
            }

            // Blowup runs from the SPAWN animation's event. Once the returned promise resolves, a
            // looping IDLE is started; the caller gets the same promise.
            var pms = PlayAnimationWithEvent(SPAWN, () =>
            {
                Blowup();
            }, true, 1f, true);
            pms.Then(result =>
            {
                AnimationDriver.PlayAnimation(IDLE, true, 1f);
            });
            return pms;


        }

        /// <summary>
        /// Units are found within radius 6 of the hero, using the UnitKind.Hero and AllEnemies
        /// filters. Only units with a MovementCmp are knocked back at speed 10 and shown a hurt
        /// animation; the others are skipped entirely. The pooled list is released before the
        /// shockwave effect is spawned at the hero's position.
        /// </summary>
        void Blowup()
        {
            UnityEngine.Debug.Log("Blowup");
            var allCaseDmg = Utils.ListPool<Unit2>.Get();
            UnitSpawnMgr.Instance.FindUnitsOfArea(allCaseDmg, transform.position, 6, UnitKind.Hero, TargetFilter.AllEnemies);
            foreach (var unit in allCaseDmg)
            {
                var movementCmp = unit.GetSceneComponent<MovementCmp>();
                if (movementCmp)
                {
                    // A unit standing exactly at the hero's position gets a zero direction,
                    // because Unity's normalized returns zero for such vectors.
                    var dir = (unit.GetController().transform.position - transform.position).normalized;
                    var speed = 10;
                    movementCmp.Knockback(dir, speed, true);

                    var modelSpine = movementCmp.GetComponent<ModelSpineCmp>();
                    if (modelSpine)
                    {
                        modelSpine.PlayHurtAnimation(true);
                    }
                }
            }
            Utils.ListPool<Unit2>.Release(allCaseDmg);


            var path = "ability/ShockWave";
            var lbin = TrashMan.recycleBinForGameObjectName(path);
            if (lbin == null)
            {
                lbin = new TrashManRecycleBin(Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path), path);
                TrashMan.manageRecycleBin(lbin);
            }
            var effect = lbin.spawn();
            effect.transform.position = transform.position;
            effect.SetActive(true);
        }

        protected override Promises.IPromise<bool> PlayDeathAnimation(float delay = 0f)
        {
            Debug.Log("Hero Died");

            // The death sound is selected by the hero's Rank.
            Singleton<SoundManager>.Instance.PlayDeathIndexed(controller.Data.Rank, transform.position, 2);

            ShadowObject.gameObject.SetActive(false);
            var dir = Movement.KnockbackVelocity;
            Promises.IPromise<bool> pms;
            // The threshold 0.1 on squared magnitude means a knockback speed above about 0.316. In
            // that case the body is flipped to face against the knockback. Both branches then play
            // DIE on the body and the legs.
            if (dir.sqrMagnitude > 0.1f)
            {
                AnimationDriver.Flip(-dir);
                pms = AnimationDriver.PlayAnimationWithPromise(ResolveAnimationName(DIE), false, 1);
                if (m_HasLeg)
                {
                    m_Anicontroller.PlayAnimation(ResolveAnimationName(DIE), false, 1);
                }
            }
            else
            {
                pms = AnimationDriver.PlayAnimationWithPromise(ResolveAnimationName(DIE), false, 1);
                if (m_HasLeg)
                {
                    m_Anicontroller.PlayAnimation(ResolveAnimationName(DIE), false, 1);
                }
            }
            // The returned promise resolves only after the tomb effect stops, not when DIE
            // finishes.
            return pms.Then<bool>(OnDieAnimationDone);
        }

        private Promises.IPromise<bool> OnDieAnimationDone(bool result)
        {
            return ShowTomb();
        }

        GameObject tombVfx;

        /// <summary>
        /// The prefab's recycle bin is registered on first use. The spawned tomb is kept in tombVfx
        /// so PlaySpawnAnimation can despawn it. The promise resolves only from the effect's
        /// Stopped event.
        /// </summary>
        private Promises.IPromise<bool> ShowTomb()
        {
            Promises.Promise2<bool> promise = new Promises.Promise2<bool>();

            string fullPath = "hero/HeroTomb";

            var bin = TrashMan.recycleBinForGameObjectName(fullPath);
            if (bin == null)
            {
                bin = new TrashManRecycleBin(Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(fullPath), fullPath);
                TrashMan.manageRecycleBin(bin);
            }

            var rd = bin.spawn();
            rd.transform.position = transform.position;
            rd.SetActive(true);

            tombVfx = rd;

            BaseEffect effect = rd.GetComponent<BaseEffect>();
            effect.Stopped += delegate ()
            {
                promise.Resolve(true);
            };
            effect.Play(false, -1f);
            return promise;
        }

        public Spine.TrackEntry PlayLegAnimation(string animName, bool loop, float timeScale = 1)
        {
            if (m_HasLeg)
            {
                // Returns null when the model has no legs, so callers must handle a missing track.
                return m_Anicontroller.PlayAnimation(animName, loop, timeScale);
            }
            return null;
        }

        public override List<Spine.TrackEntry> PlayAnimationRetTrack(string animName, float timeScale = 1, bool syncLeg = true, bool loop = false)
        {
            // The loop argument is not passed on: body and legs both play once, and the leg track
            // is added to the returned list only when syncLeg is set.
            var ret = base.PlayAnimationRetTrack(animName, timeScale, true, false); //上半身循环不应该暴露出来
            if (m_HasLeg && syncLeg)
            {
                ret.Add(m_Anicontroller.PlayAnimation(animName, false, timeScale)); 
            }
            return ret;
        }

        public sealed override Promises.IPromise<bool> PlayAnimation(string animName, bool loop, bool syncLeg = true)
        {
            var ret = base.PlayAnimation(animName, loop, true); //上半身循环不应该暴露出来
            if (m_HasLeg && syncLeg)
            {
                // The legs always run at time scale 1.
                m_Anicontroller.PlayAnimation(animName, loop, 1);
            }
            return ret;
        }

        public sealed override Promises.IPromise<bool> PlayAnimationWithEvent(string animName, Action onEvent, bool toIdle = true, float timeScale = 1, bool syncLeg = true)
        {
            var ret = base.PlayAnimationWithEvent(animName, onEvent, toIdle, timeScale, true);
            if (m_HasLeg && syncLeg)
            {
                // The legs play once at speed 1 regardless of timeScale; the returned promise
                // tracks only the body.
                m_Anicontroller.PlayAnimation(animName, false, 1f);
            }
            return ret;
        }

        public sealed override Promises.IPromise<bool> PlayAbilityAnimation(string animName, float duration, Action onEvent = null, bool loop = false, bool syncLeg = true)
        {
            // Unlike the other overrides, this one passes syncLeg through to the base call
            // unchanged.
            var ret = base.PlayAbilityAnimation(animName, duration, onEvent, loop, syncLeg);
            if (m_HasLeg && syncLeg)
            {
                m_Anicontroller.PlayAnimation(animName, loop, 1f);
            }
            return ret;
        }

        public sealed override void PlayAnimationNoPromise(string animName, bool loop, bool syncLeg = true)
        {
            // The body gets the resolved animation name, while the legs get animName unchanged.
            base.PlayAnimationNoPromise(ResolveAnimationName(animName), loop, true);
            if (m_HasLeg && syncLeg)
            {
                m_Anicontroller.PlayAnimation(animName, loop, 1f);
            }
        }

        public sealed override void ChangeColor(UnityEngine.Color color, float duration)
        {
            base.ChangeColor(color, duration);
            if (m_HasLeg)
            {
                m_Anicontroller.ChangeColor(duration, color);
            }
            if (m_Anicontroller2 != null)
            {
                m_Anicontroller2.ChangeColor(duration, color);
            }
        }

        public sealed override void ResetColor()
        {
            base.ResetColor();
            if (m_HasLeg)
            {
                m_Anicontroller.ResetColor();
            }
            if (m_Anicontroller2 != null)
            {
                m_Anicontroller2.ResetColor();
            }
        }

        public sealed override void Tint(Color color)
        {
            base.Tint(color);

            if (m_HasLeg)
            {
                m_Anicontroller.SetTint(color);
            }
            if (m_Anicontroller2 != null)
            {
                m_Anicontroller2.SetTint(color);
            }
        }



        public override void OnStateUpdate(UnitState2 changedStates)
        {
            base.OnStateUpdate(changedStates);
            // Reacts only when the DamageImmue bit is among the changed states: the hero is tinted
            // at 0.6 alpha while immune and opaque white otherwise.
            if ((changedStates & UnitState2.DamageImmue) != 0)
            {
                var isImune = controller.HasState(UnitState2.DamageImmue);
                var c = Color.white;
                if(isImune)
                {
                    c.a = 0.6f;
                }
                Tint(c);
            }
        }
    }

    /// <summary>
    /// A list of items plus an integer Slot.
    /// </summary>
    public class Inventory
    {
        public readonly System.Collections.Generic.List<Item.Item> Items = new System.Collections.Generic.List<Item.Item>();
        public int Slot;

        /// <summary>
        /// Makes a shallow copy: a new list holding the same entries in the same order, so adding
        /// to or removing from the clone's list leaves the original list unchanged.
        /// </summary>
        public Inventory Clone()
        {
            var ret = new Inventory();
            ret.Slot = this.Slot;
            int cnt = Items.Count;
            for(int i = 0; i < cnt; i++)
            {
                ret.Items.Add(this.Items[i]);
            }
            return ret;
        }
    }
}
