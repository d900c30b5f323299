/*
 * Manages the visual side of a unit. On Awake it finds the Model, Body, GunRotateCenter and Shadow
 * children, caches the colliders, and gets or creates shared pooled bins for spawn, death and
 * corpse visuals. Other code uses it to read pivots, bounds and aim, to parent effects and status
 * icons under containers that move with the model, and to lock rotation or flipping through string
 * keys. Spawn and death methods return promises that resolve when a pooled effect stops, a tween
 * finishes or a wait ends. Init restores the model for reuse, and the death hooks clear effects
 * and change collision layers.
 */
using DG.Tweening;
using Promises;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// Base model component; the virtual members with empty or trivial bodies are the defaults a
    /// derived type may override.
    /// </summary>
    public class ModelCmp : UnitComponent, IInitializable, IBulletEvents, IDestroyListener
    {
        /// <summary>
        /// Picks the death style when PlayDieAnimaition takes the normal branch: true uses
        /// PlayDeathAnimation (knockback plus a wait), false uses PlayTweenDeath (the model tips
        /// over).
        /// </summary>
        public bool HasModelDeathAnimation = false;
        /// <summary>
        /// Each of these names is prefixed with "creep/" in LoadAnimationBins to form the bundle
        /// and bin name; an empty name leaves that bin null, so by default no corpse is spawned.
        /// </summary>
        public string SpawnAnimationName = "SpawnAnimation";
        public string DeathAnimationName = "DeathAnimation";
        public string CorpseName = string.Empty;
        /// <summary>
        /// Flag set read by PlayDieAnimaition: KnockOff turns on knockback distance and Normal
        /// allows the animation or tween branch; with neither flag the explosion path is used.
        /// </summary>
        [FieldLabel]
        public DeathFlags DieType;

        /// <summary>
        /// AimPivot can be replaced through AimTransform; BasePivot always ends up non-null after
        /// Awake, because it falls back to the root transform.
        /// </summary>
        protected Transform AimPivot;
        protected Transform BasePivot;
        protected bool IsDead;
        /// <summary>
        /// Set to true in OnDestroy so that Center stops reading transform and returns Vector3.zero
        /// instead.
        /// </summary>
        bool m_IsClone = false;
        /// <summary>
        /// Each entry is one caller's lock on flipping or rotating, keyed by string; a repeated Add
        /// of the same key counts once, so one enable call with that key releases it.
        /// </summary>
        HashSet<string> m_FlipFlags = new HashSet<string>();
        HashSet<string> m_RotationStorage = new HashSet<string>();
        bool m_ActiveEffect = true;

        protected GameObject ModelObject;
        protected GameObject ShadowObject;
        protected GameObject effectContainer;
        protected ModelKind CurrentModelKind;
        protected GameObject BodyEffectContainer;
        GameObject m_StatusIconObj;
        protected TrashManRecycleBin SpawnBin;
        TrashManRecycleBin m_DieAnimBinClass;
        TrashManRecycleBin m_CorpseClass;
        protected MovementCmp Movement;
        /// <summary>
        /// Model rotation captured in Awake; Init restores it, and the corpse and tween death use
        /// it as their base angle.
        /// </summary>
        Quaternion m_OldModelRotation;

        /// <summary>
        /// Raised only by Rotate when no rotation lock is held; listeners perform the actual turn.
        /// </summary>
        public event System.Action<Vector2> RotateRequested;
        public event System.Action<Vector2> AimDirectionChanged;

        public Transform AimTransform
        {
            // Unity's bool conversion treats a destroyed Transform as false, so a destroyed custom
            // pivot falls back to BasePivot.
            get { return AimPivot ? AimPivot : BasePivot; }
            set { AimPivot = value; }
        }

        public virtual Transform BasePivotTransform { get { return BasePivot; } }

        Vector2 m_LookXY;
        public Vector2 AimDirection
        {
            get { return m_LookXY; }
            set
            {
                m_LookXY = value;
                // Raised on every assignment, even when the value is unchanged.
                if (AimDirectionChanged != null)
                    AimDirectionChanged(m_LookXY);
            }
        }

        public Vector3 PivotPosition { get { return BasePivot.transform.position; } }

        Collider2D m_BodyCollider;
        public Collider2D BodyCollider { get { return m_BodyCollider; } }
        bool m_HasBodyCollider = false; //因为m_BodyCollider有可能引用已经销毁的Object, 导致Update里的(ModelCmp == null)卡住

        public Vector3 Center
        {
            get {
                // Fallback order: body collider centre, then root position while not destroyed,
                // then zero.
                if (m_HasBodyCollider && m_BodyCollider != null)
                    return m_BodyCollider.bounds.center;
                if (!m_IsClone && transform != null)
                    return transform.position;

                return Vector3.zero;
            }
        }

        public Bounds BodyBounds
        {
            get {
                // Without a body collider this returns a 0.01 box at the root position rather than
                // throwing.
                if (m_HasBodyCollider)
                    return m_BodyCollider.bounds;
                else
                    return new Bounds(transform.position, new Vector3(0.01f, 0.01f));
            }
        }

        Collider2D m_UniCollider;
        bool m_HasUniCollider = false;
        public Bounds RootBounds
        {
            get {
                if (m_HasUniCollider)
                    return m_UniCollider.bounds;
                else
                    return new Bounds(transform.position, new Vector3(0.01f, 0.01f));
            }
        }

        public Vector3 WorldPosition
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public bool CanRotate
        {
            // True only while no key holds a rotation lock.
            get { return m_RotationStorage.Count == 0; }
        }

        public bool CanFlip
        {
            get { return m_FlipFlags.Count == 0; }
        }

        public GameObject ModelRoot
        {
            get { return ModelObject; }
        }

        public bool AttachEffectsToBody
        {
            get { return m_ActiveEffect; }
            set { m_ActiveEffect = value; }
        }

        public GameObject EffectContainer
        {
            get
            {
                // Created lazily under the model root so effects follow it; with no ModelObject
                // this returns null, so AttachEffect and AttachStatusIcon need a model to be
                // present.
                if (effectContainer == null)
                {
                    if (ModelObject)
                    {
                        GameObject effectObj = new GameObject("Effect");
                        effectObj.transform.SetParent(ModelObject.transform);
                        effectObj.transform.localPosition = Vector3.zero;

                        effectContainer = effectObj;
                    }
                }
                return effectContainer;
            }
        }

        /// <summary>
        /// Everything is found by fixed child paths, so a prefab without "Model" or "Shadow" leaves
        /// those fields null, and methods such as Jump need them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            BasePivot = transform.Find("Model/GunRotateCenter");
            if (!BasePivot)
                BasePivot = transform;
            AimPivot = BasePivot;

            Transform modelTs = transform.Find("Model");
            if (modelTs)
            {
                ModelObject = modelTs.gameObject;
                Transform bodyTs = ModelObject.transform.Find("Body");
                if (bodyTs)
                {
                    m_BodyCollider = bodyTs.GetComponent<Collider2D>();
                    m_HasBodyCollider = (m_BodyCollider != null);
                    bodyTs.gameObject.AddComponent<BodyController>().ModelCmp = this;
                }
                else
                {
                    m_HasBodyCollider = false;
                }
                // Taken after Model is found, so it is the prefab's rest rotation before any tilt
                // or flip.
                m_OldModelRotation = modelTs.transform.rotation;
            }

            m_UniCollider = GetComponent<Collider2D>();
            m_HasUniCollider = (m_UniCollider != null);
            Transform shadowTs = transform.Find("Shadow");
            if (shadowTs)
            {
                ShadowObject = shadowTs.gameObject;
            }
            // Assumed starting kind; ChangeModel compares the requested kind against this.
            CurrentModelKind = ModelKind.Sprite;
            Movement = GetComponent<MovementCmp>();

            // Runs in Awake after the serialized names are loaded, so inspector values choose the
            // bins.
            LoadAnimationBins();

            m_IsClone = false;
        }

        public virtual void SwitchWeapon(Item.WeaponItem targetItem)
        {
        }

        public virtual float SqrUnitDistance(Unit2 target)
        {
            // Measures from this unit's position to the target's closest point; with the base
            // ClosestPoint that is the target's root, e.g. roots at (0,0) and (3,4) give 25.
            return (target.GetSceneComponent<ModelCmp>().ClosestPoint(transform.position) - transform.position).sqrMagnitude;
        }

        public virtual float SqrUnitDistance(Vector3 pos)
        {
            return (pos - transform.position).sqrMagnitude;
        }

        public virtual Vector3 ClosestPoint(Vector3 pos)
        {
            return transform.position;
        }

        public virtual void ChangeColor(Color color, float time)
        {
        }

        public void AttachEffect(GameObject effect)
        {
            effect.transform.SetParent(EffectContainer.transform, true);
        }

        /// <summary>
        /// A bin already registered under the same name is reused, so units with the same names
        /// share one pool; otherwise the asset is loaded from the bundle and a new bin is
        /// registered.
        /// </summary>
        protected void LoadAnimationBins()
        {
            if (!string.IsNullOrEmpty(SpawnAnimationName))
            {
                string bundleName = "creep/" + SpawnAnimationName;
                SpawnBin = TrashMan.recycleBinForGameObjectName(bundleName);
                if (SpawnBin == null)
                {
                    GameObject resObj = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(bundleName);
                    SpawnBin = new TrashManRecycleBin(resObj, bundleName);
                    TrashMan.manageRecycleBin(SpawnBin);
                }
            }
            if (!string.IsNullOrEmpty(DeathAnimationName))
            {
                string bundleName = "creep/" + DeathAnimationName;
                m_DieAnimBinClass = TrashMan.recycleBinForGameObjectName(bundleName);
                if (m_DieAnimBinClass == null)
                {
                    GameObject resObj = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(bundleName);
                    m_DieAnimBinClass = new TrashManRecycleBin(resObj, bundleName);
                    TrashMan.manageRecycleBin(m_DieAnimBinClass);
                }
            }
            if (!string.IsNullOrEmpty(CorpseName))
            {
                string bundleName = "creep/" + CorpseName;
                m_CorpseClass = TrashMan.recycleBinForGameObjectName(bundleName);
                if (m_CorpseClass == null)
                {
                    GameObject resObj = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(bundleName);
                    m_CorpseClass = new TrashManRecycleBin(resObj, bundleName);
                    TrashMan.manageRecycleBin(m_CorpseClass);
                }
            }
        }

        /// <summary>
        /// 显示与关闭模型, 显示时恢复其子节点效果
        /// </summary>
        /// <param name="visible"></param>
        public void EnableModel(bool visible)
        {
            // Does nothing on an inactive unit, so showing or hiding has no effect until the unit
            // is active.
            if (!gameObject.activeInHierarchy)
                return;

            if (ModelObject)
                ModelObject.SetActive(visible);
            if (ShadowObject)
                ShadowObject.SetActive(visible);

            // Only showing resumes child effects; hiding just deactivates model and shadow and
            // leaves the effects alone.
            if (visible)
            {
                if (effectContainer)
                {
                    if (!effectContainer.activeSelf)
                        effectContainer.SetActive(true);
                    foreach (Transform child in EffectContainer.transform)
                    {
                        BaseEffect effect = child.GetComponent<BaseEffect>();
                        if (effect)
                            effect.Resume();
                    }
                }
                if (BodyEffectContainer)
                {
                    if (!BodyEffectContainer.activeSelf)
                        BodyEffectContainer.SetActive(true);
                    foreach (Transform child in BodyEffectContainer.transform)
                    {
                        BaseEffect effect = child.GetComponent<BaseEffect>();
                        if (effect)
                            effect.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// Children with a BaseEffect are stopped; any other child object is destroyed outright.
        /// </summary>
        protected void StopEffects()
        {
            if (effectContainer)
            {
                foreach (Transform child in effectContainer.transform)
                {
                    BaseEffect effect = child.GetComponent<BaseEffect>();
                    if (effect)
                        effect.Stop();
                    else
                    {
                        Object.Destroy(child.gameObject);
                    }
                }
            }
        }

        public void Jump()
        {
            // Needs a Shadow child; ShadowCast is added only once and set to follow this unit,
            // then re-enabled on later jumps.
            ShadowCast shadowCast = ShadowObject.GetComponent<ShadowCast>();
            if (!shadowCast)
            {
                shadowCast = ShadowObject.AddComponent<ShadowCast>();
                shadowCast.FollowedObject = gameObject;
            }
            shadowCast.enabled = true;
        }

        public void StopJump()
        {
            ShadowObject.GetComponent<ShadowCast>().enabled = false;
        }

        public void ToggleFlip(string key, bool enable)
        {
            // enable true releases this key's lock; false adds it, and CanFlip stays false while
            // any key remains.
            if (enable)
                m_FlipFlags.Remove(key);
            else
                m_FlipFlags.Add(key);
        }

        /// <summary>
        /// 是否打开模型用于物理碰撞检测的box collider
        /// </summary>
        /// <param name="enable"></param>
        public void EnableBodyCollider(bool enable)
        {
            // Silently ignored when Awake found no Body collider.
            if (m_HasBodyCollider)
                m_BodyCollider.enabled = enable;
        }

        /// <summary>
        /// 将GameObject转移成body特效, 让它跟随body移动, 先寻找一个BODY的子节点, 将effectObj放入子节点
        /// </summary>
        /// <param name="effect"></param>
        public void AttachBodyEffect(GameObject effect)
        {
            // Without a body collider the effect is left where it is and not parented.
            if (!m_HasBodyCollider)
                return;

            // With body effects turned off, the incoming effect is stopped or destroyed instead of
            // attached.
            if (!m_ActiveEffect)
            {
                BaseEffect baseEffect = effect.GetComponent<BaseEffect>();
                if (baseEffect)
                {
                    baseEffect.Stop();
                }
                else
                {
                    Object.Destroy(effect);
                }
                return;
            }

            // Created under the collider's own transform so body effects follow Body rather than
            // the model root.
            if (!BodyEffectContainer)
            {
                GameObject effectGbj = new GameObject("Effect");
                effectGbj.transform.SetParent(m_BodyCollider.transform);

                BodyEffectContainer = effectGbj;
            }
            effect.transform.SetParent(BodyEffectContainer.transform);
        }

        /// <summary>
        /// 删除BodyEffect
        /// </summary>
        public void RemoveBodyEffect()
        {
            if (BodyEffectContainer)
            {
                foreach (Transform child in BodyEffectContainer.transform)
                {
                    BaseEffect effect = child.GetComponent<BaseEffect>();
                    if (effect)
                        effect.Stop();
                    else
                    {
                        Object.Destroy(child.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// 将GameObject转移到StatusIconObj下, 并将其放置在body上方, 先判断有无m_BodyCollider,没有就直接返回, 有的话判断StatusIconObj是否为空创建新节点, 将GameObject转移给他, 计算出体积, 将GameObject位置置于体积中心上方
        /// </summary>
        /// <param name="statusIconObj"></param>
        public void AttachStatusIcon(GameObject statusIconObj)
        {
            if (!m_HasBodyCollider)
                return;

            if (m_StatusIconObj == null)
            {
                GameObject bodyStatusObj = new GameObject("Stats");
                bodyStatusObj.transform.SetParent(EffectContainer.transform);
                m_StatusIconObj = bodyStatusObj;
            }

            statusIconObj.transform.SetParent(m_StatusIconObj.transform);

            Bounds bounds = BodyBounds;
            // Places the icon 0.6 above the top of the body: centre (0,1) with extents.y 0.5 puts
            // it at (0,2.1).
            statusIconObj.transform.position = bounds.center + new Vector3(0, bounds.extents.y + 0.6f);
        }

        /// <summary>
        /// 删除所有状态显示
        /// </summary>
        public void RemoveStatsIcon()
        {
            if (m_StatusIconObj)
            {
                foreach (Transform child in m_StatusIconObj.transform)
                {
                    // Icons are returned through TrashMan.despawn, so they are expected to come
                    // from TrashMan pools.
                    TrashMan.despawn(child.gameObject);
                }
            }
        }

        public void ToggleRotation(string key, bool enable)
        {
            // Same key scheme as ToggleFlip: false adds a lock and true releases it.
            if (enable)
                m_RotationStorage.Remove(key);
            else
                m_RotationStorage.Add(key);
        }

        public virtual bool Rotate(Vector2 aimTarget)
        {
            // Returns false while locked; otherwise it asks listeners to rotate and reports true.
            if (!CanRotate)
                return false;

            if (RotateRequested != null)
                RotateRequested.Invoke(aimTarget);

            return true;
        }

        public virtual bool Flip(Vector2 aimTarget)
        {
            // The base class only reports whether flipping is allowed; it does not turn anything.
            if (!CanFlip)
                return false;

            return true;
        }

        void OnDestroy()
        {
            m_IsClone = true;
        }

        /// <summary>
        /// Clears model effects, body effects and status icons when the unit is destroyed.
        /// </summary>
        public virtual void OnDestroyed(Unit2 defender, bool playerKilled)
        {
            StopEffects();
            RemoveBodyEffect();
            RemoveStatsIcon();
        }

        public virtual void OnDead(Unit2 defender, Unit2 attacker)
        {
            // When the unit has movement, the body collider moves to the no-collision layer and
            // stops being a trigger; Init reverses both to BodyLayer and trigger.
            if (m_HasBodyCollider && GetComponent<MovementCmp>() != null)
            {
                m_BodyCollider.gameObject.layer = GameLayers.NoUnitCollisionLayer;
                m_BodyCollider.isTrigger = false;
            }

            // Needs a DeathComponent on the same object; the root changes layer only when that
            // component destroys the unit on death.
            if (GetComponent<DeathComponent>().DestoryOnDeath)
            {
                gameObject.layer = GameLayers.NoUnitCollisionLayer;
            }
        }

        public virtual void ChangeModel(GameObject model, ModelKind type)
        {
            // Renamed so that the Awake lookup of "Model" matches it.
            model.name = "Model";
            // Same kind: keep this component, swap the model reference and move the existing
            // effect container under the new model.
            if (CurrentModelKind == type)
            {
                ModelObject = model;
                if (effectContainer)
                    effectContainer.transform.SetParent(ModelObject.transform);

                return;
            }

            //模型类型不匹配, 移除掉旧的Cmp, 插入新的Cmp
            GameObject.Destroy(ModelObject);
            // Other kind: the old model and this component are destroyed and a component of the
            // matching kind is added, which runs its own Awake lookups.
            if (type == ModelKind.Sprite)
            {
                Destroy(this);
                gameObject.AddComponent<ModelCmp>();
            }
            else if (type == ModelKind.Spine)
            {
                Destroy(this);
                gameObject.AddComponent<ModelSpineCmp>();
            }
        }

        /// <summary>
        /// Prepares a pooled unit for reuse: upright model, visible, body collider back to a
        /// trigger on BodyLayer, and every flip and rotation lock cleared.
        /// </summary>
        public void Init(Unit2 defender)
        {
            if (ModelObject)
                ModelObject.transform.rotation = m_OldModelRotation;

            EnableModel(true);
            if (m_HasBodyCollider)
            {
                m_BodyCollider.gameObject.layer = GameLayers.BodyLayer;
                m_BodyCollider.isTrigger = true;
            }
            m_FlipFlags.Clear();
            m_RotationStorage.Clear();
        }

        public virtual IPromise<bool> PlaySpawnAnimation()
        {
            // The unit is immune to damage until the spawn effect stops; this needs a non-empty
            // SpawnAnimationName so that SpawnBin exists.
            controller.SetState(UnitState2.DamageImmue);
            Promise2<bool> promise = new Promise2<bool>();
            var handle = SpawnBin.RetainGameObject();
            handle.SetActive(true);
            handle.transform.position = transform.position;

            var effect = handle.GetComponent<BaseEffect>();
            System.Action onSpawnStopped = null;
            // The handler unsubscribes itself first, so a pooled effect played again later does
            // not resolve this promise or reset the state again.
            onSpawnStopped = () =>
            {
                effect.Stopped -= onSpawnStopped;
                controller.ResetState(UnitState2.DamageImmue);
                promise.Resolve(true);
            };
            effect.Stopped += onSpawnStopped;

            effect.Play(false, -1f);

            return promise;
        }

        void _PlayCorpseEffect(Vector2 dir)
        {
            if (m_CorpseClass == null)
                return;

            var handle = m_CorpseClass.RetainGameObject();
            handle.SetActive(true);
            handle.transform.position = transform.position;
            // Rightward direction keeps the rest rotation; any other, including x == 0, turns it
            // 180 degrees about z, e.g. a rest angle of 0 becomes 180.
            if (dir.x > 0)
            {
                handle.transform.rotation = m_OldModelRotation;
            }
            else
            {
                handle.transform.rotation = Quaternion.AngleAxis(m_OldModelRotation.eulerAngles.z + 180f, Vector3.forward);
            }

            var effect = handle.GetComponent<BaseEffect>();
            effect.Play(false, -1f);
        }

        public IPromise<bool> PlayDieAnimaition(BulletData bullet)
        {
            // Worked example of the knockback roll: with KnockbackChance 30, a roll in [0,100) of
            // 30 or more zeroes the distance, so about 70% of hits give no knockback. Without a
            // bullet, a distance under 0.05 is zeroed.
            bool enableKnockOff = (DieType & DeathFlags.KnockOff) != 0;
            bool playDeathAnimation = (DieType & DeathFlags.Normal) != 0;
            float knockOff;
            if (enableKnockOff && Movement)
            {
                knockOff = Movement.KnockbackDistance();
                if (bullet != null)
                {
                    if (Random.Range(0f, 100f) >= bullet.KnockbackChance)
                        knockOff = 0;
                }
                else if (knockOff < 0.05f)
                    knockOff = 0;
            }
            else
            {
                knockOff = 0;
            }

            int dieExecutor;
            // With Normal set and a death bin loaded, the choice is a coin flip between animation
            // or tween (0) and explosion (1); Normal alone always gives 0, and no Normal flag
            // always gives 1.
            if (playDeathAnimation && m_DieAnimBinClass != null)
            {
                dieExecutor = Random.value < 0.5f ? 0 : 1;
            }
            else if (playDeathAnimation)
            {
                dieExecutor = 0;
            }
            else
            {
                dieExecutor = 1;
            }

            switch (dieExecutor)
            {
                case 0:
                    // With KnockOff set, 2 is added, so even a zeroed roll still passes distance 2
                    // to the death method; without the flag it passes 0.
                    if (HasModelDeathAnimation)
                        return PlayDeathAnimation(enableKnockOff ? (knockOff + 2) : 0);
                    else
                        return PlayTweenDeath(enableKnockOff ? (knockOff + 2) : 0);
            }

            // Explosion path; knockback effects apply only when the rolled distance is above 0.05.
            return PlayExplosionDeath(knockOff > 0.05f);
        }

        protected virtual IPromise<bool> PlayDeathAnimation(float knockOff = 0)
        {
            // Knockback uses the current knockback direction, and the promise resolves after the
            // remaining knockback time read after Knockback is called, or at once with no
            // MovementCmp.
            if (knockOff > 0 && Movement)
            {
                var dir = Movement.KnockbackVelocity.normalized;
                Movement.Knockback(dir, knockOff, true);
            }
            Promise2<bool> deathPromise = new Promise2<bool>();
            StartCoroutine(CoroutineHelper.WaitSecondsThen(Movement ? Movement.KnockbackTimeLeft : 0f, () =>
            {
                deathPromise.Resolve(true);
            }));

            return deathPromise;
        }

        protected virtual IPromise<bool> PlayTweenDeath(float knockOff)
        {
            Promise2<bool> deathPromise = new Promise2<bool>();
            InputCmp input = GetComponent<InputCmp>();
            if (input)
                input.Stand();
            // The tween lasts the knockback time when knockback applies, otherwise 0.5 seconds.
            float timer;
            if (knockOff > 0 && Movement)
            {
                var dir = Movement.KnockbackVelocity.normalized;
                Movement.Knockback(dir, knockOff, true);
                timer = Movement.KnockbackTimeLeft;
            }
            else
            {
                timer = 0.5f;
            }

            // Random.Range(0, 2) returns 0 or 1, so the model tips 90 degrees one way or the other
            // from its rest angle, e.g. 0 becomes 90 or -90.
            var target = new Vector3(0, 0, m_OldModelRotation.eulerAngles.z + (Random.Range(0, 2) == 0 ? 90 : -90));
            ModelObject.transform.DORotate(target, timer, RotateMode.Fast).SetEase(Ease.OutSine).OnComplete(() =>
            {
                deathPromise.Resolve(true);
            });

            var unit = controller.Unit;

            if (unit.Kind == UnitKind2.Hero)
            {
                // Heroes play death sound variant 0 here; the effect-less explosion path uses
                // variant 1.
                Singleton<SoundManager>.Instance.PlayDeathIndexed(unit.Rank, transform.position, 0);
            }

            return deathPromise;
        }

        public virtual bool GetFlip()
        {
            return false;
        }

        protected virtual IPromise<bool> PlayExplosionDeath(bool enableKnockback)
        {
            // The model is hidden and all attached visuals are cleared before the corpse and death
            // effect are spawned in its place.
            EnableModel(false);
            StopEffects();
            RemoveBodyEffect();
            RemoveStatsIcon();

            // Corpse facing: knockback velocity when knocked back, else the reverse of the move
            // direction, else the flip state from GetFlip.
            if (Movement)
            {
                if (enableKnockback)
                {
                    _PlayCorpseEffect(Movement.KnockbackVelocity);
                }
                else
                {
                    _PlayCorpseEffect(-Movement.MoveDirection);
                }
            }
            else
            {
                _PlayCorpseEffect(GetFlip() ? Vector2.left : Vector2.right);
            }

            return _PlayDeathEffect(enableKnockback);
        }

        IPromise<bool> _PlayDeathEffect(bool enableKnockOff)
        {
            if (m_DieAnimBinClass != null)
            {
                Promise2<bool> corpsePromise = new Promise2<bool>();

                var handle = m_DieAnimBinClass.RetainGameObject();
                handle.SetActive(true);
                var pos = transform.position;
                // The pooled death effect is placed at z -1, while the corpse keeps the unit's z.
                pos.z = -1f;
                handle.transform.position = pos;
                var effect = handle.GetComponent<BaseEffect>();
                if (enableKnockOff)
                {
                    var aniEffect = effect as AdvancedParticleEffect;
                    if (aniEffect)
                    {
                        // Needs an InputCmp whenever the knockback branch meets an
                        // AdvancedParticleEffect.
                        GetComponent<InputCmp>().Stand();
                        //沿着击飞方向飞出
                        if (Movement && Movement.IsKnockedBack)
                        {
                            var dir = Movement.KnockbackVelocity.normalized;
                            // A zero knockback velocity normalizes to zero length and fails this
                            // check, so the effect gets the default velocity instead of 12 units
                            // along the knockback direction.
                            if (Mathf.Approximately(dir.sqrMagnitude, 1))
                            {
                                Vector2 velocity = dir * 12;
                                aniEffect.ApplyVelocity(velocity, 3);
                            }
                            else
                            {
                                aniEffect.ApplyDefaultVelocity();
                            }
                        }
                        else
                        {
                            aniEffect.ApplyDefaultVelocity();
                        }
                    }
                }
                else
                {
                    var aniEffect = effect as AdvancedParticleEffect;
                    if (aniEffect)
                    {
                        aniEffect.ApplyDefaultVelocity();
                    }
                }
                System.Action onDeathStopped = null;
                // The handler unsubscribes itself first, as in PlaySpawnAnimation, so reusing the
                // pooled effect does not resolve this promise again.
                onDeathStopped = () =>
                {
                    effect.Stopped -= onDeathStopped;
                    corpsePromise.Resolve(true);
                };
                effect.Stopped += onDeathStopped;
                effect.Play(false, -1f);

                return corpsePromise;
            }

            // Reached only when no death bin exists: heroes play sound variant 1 and the promise
            // resolves at once.
            var unit = controller.Unit;

            if (unit.Kind == UnitKind2.Hero)
            {
                Singleton<SoundManager>.Instance.PlayDeathIndexed(unit.Rank, transform.position, 1);
            }

            return Promise2<bool>.Resolved(true);
        }
    }
}
