/*
 * Models one configured ability. A key-value definition is parsed once into behavior flags, a
 * target filter, cast range, cooldown, cast animation, special values, modifiers and "On…" trigger
 * bindings, and the instance then handles casting, cooldown and limited-use counting for one
 * caster unit. A cast runs in a fixed order: a start event is dispatched, a pending flag blocks
 * new casts, the animation's event point dispatches the executed event, and when the animation
 * promise completes the flag clears, a cooldown coroutine starts on the caster's controller and a
 * finished event goes out. Every public event adds or removes listeners on one private dispatcher
 * keyed by Abilities2 keys, and the cast methods, RaiseEvent and UnregisterListener all work on
 * that same listener table. Special values can be per-chapter lists or expressions with
 * placeholders, and they are resolved again on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using B83.ExpressionParser;
using Rebellion.Item;
using RSG;
using KVLib;
using Promises;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Rebellion.Abilities {
    /// <summary>
    /// The pending flag, cooldown timer, cast count and saved target point all belong to the single
    /// caster set by the Unit2 constructor or by ApplyPassiveModifiers. That caster is used for
    /// range checks, sound position and running the cooldown coroutine.
    /// </summary>
    public class Ability3 : IEquatable<Ability3>{
        /// <summary>
        /// The Unit2 constructor dispatches this key before it returns, which is before outside
        /// code can subscribe. Listeners added afterwards only receive it if RaiseEvent is called
        /// with the same key.
        /// </summary>
        public event EventHandler Initialized {
            add => _eventWrapper.AddListener(Abilities2.Ability01, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability01, value);
        }
        /// <summary>
        /// Dispatched first thing in Release, before triggers and passive modifiers are torn down,
        /// so handlers still see the ability intact.
        /// </summary>
        public event EventHandler Disposing {
            add => _eventWrapper.AddListener(Abilities2.Ability02, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability02, value);
        }
        /// <summary>
        /// Dispatched at the very start of CastNoTarget, before the pending flag is set.
        /// </summary>
        public event EventHandler CastStarted {
            add => _eventWrapper.AddListener(Abilities2.Ability03, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability03, value);
        }
        /// <summary>
        /// The args object is taken from a pool and released right after dispatch, so handlers must
        /// not keep a reference to it after they return. The same holds for every pooled-args event
        /// below.
        /// </summary>
        public event EventHandler<UnitEventArgs> UnitCastStarted {
            add => _eventWrapper.AddListener(Abilities2.Ability04, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability04, value);
        }
        public event EventHandler<PositionEventArgs> PointCastStarted {
            add => _eventWrapper.AddListener(Abilities2.Ability05, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability05, value);
        }
        /// <summary>
        /// This class never dispatches the keys of this event or the next three itself. They fire
        /// only when RaiseEvent is called with their key.
        /// </summary>
        public event EventHandler<UnitEventArgs> UnitCastEnded {
            add => _eventWrapper.AddListener(Abilities2.Ability06, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability06, value);
        }
        public event EventHandler<UnitEventArgs> UnitCastCanceled {
            add => _eventWrapper.AddListener(Abilities2.Ability07, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability07, value);
        }
        public event EventHandler<UnitEventArgs> UnitCastPrepared {
            add => _eventWrapper.AddListener(Abilities2.Ability08, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability08, value);
        }
        public event EventHandler<UnitEventArgs> UnitCastApproved {
            add => _eventWrapper.AddListener(Abilities2.Ability09, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability09, value);
        }
        /// <summary>
        /// Dispatched by OnCastExecuted at the animation event point of a no-target cast. It is
        /// dispatched at once when there is no cast animation or no spine component.
        /// </summary>
        public event EventHandler CastExecuted {
            add => _eventWrapper.AddListener(Abilities2.Ability10, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability10, value);
        }
        /// <summary>
        /// Dispatched after each completed cast of all three kinds. The cooldown has already
        /// started by then, and the promise's boolean result is ignored.
        /// </summary>
        public event EventHandler CastFinished {
            add => _eventWrapper.AddListener(Abilities2.Ability14, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability14, value);
        }
        /// <summary>
        /// Only the parameterless CanDoAbility dispatches this key, when it refuses a cast because
        /// the cooldown is running.
        /// </summary>
        public event EventHandler CastOnCooldown {
            add => _eventWrapper.AddListener(Abilities2.Ability13, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability13, value);
        }
        public event EventHandler<UnitEventArgs> UnitCastExecuted {
            add => _eventWrapper.AddListener(Abilities2.Ability11, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability11, value);
        }
        /// <summary>
        /// mCasterPointSave is stored just before this dispatch, so handlers can already call
        /// GetTargetPoint.
        /// </summary>
        public event EventHandler<PositionEventArgs> PointCastExecuted {
            add => _eventWrapper.AddListener(Abilities2.Ability12, value);
            remove => _eventWrapper.RemoveListener(Abilities2.Ability12, value);
        }
        /// <summary>
        /// CooldownStarted receives the full cooldown length. CooldownChanged receives the full
        /// length from ResetCooldown but the new elapsed time from AdvanceCooldown.
        /// </summary>
        public event Action<float> CooldownStarted;
        public event Action<float> CooldownChanged;
        public AbilityScope Owner {
            get => mOwner;
            set => mOwner = value;
        }
        public Item.Item AbilityItem => itemSource;
        public KeyValue ModifierData => mModifiers;
        public string AbilityName => mAbilityName;
        /// <summary>
        /// Counts elapsed cooldown time upward from 0 toward mCoolDown; it does not count time
        /// left. DelayCd stops once it reaches mCoolDown.
        /// </summary>
        public float CooldownProgress {
            get => mCooldownRemaining;
            set {
                // A value exactly equal to the current one is ignored. Values at or above the
                // cooldown are clamped: with a cooldown of 5 and progress of 3, adding 4 gives 7,
                // which is stored as 5, so DelayCd exits on its next frame. Values below the
                // cooldown, including negative ones, are stored unchanged.
                if (Math.Abs(value - mCooldownRemaining) <= 0f) {
                    return;
                }
                
                if (value >= mCoolDown) {
                    mCooldownRemaining = mCoolDown;
                    return;
                }
                mCooldownRemaining = value;
            }
        }
        public bool IsPassive => _isPassive;

        public string Texture => mAbilityTexture;

        public ItemQuality Color {
            get => mUnitRarity;
        }

        public int SlotIndex {
            get => mSlotIndex;
        }

        public int Level {
            get => mLevel;
            set => mLevel = value;
        }

        private AbilityScope mOwner;
        public bool IsAvailable;
        private Item.Item itemSource;
        /// <summary>
        /// This class always assigns mModel and mModelCaster together to the same unit. Both stay
        /// null after the Item constructor until ApplyPassiveModifiers runs.
        /// </summary>
        private Unit2 mModel;
        private Unit2 mModelCaster;
        /// <summary>
        /// Set only inside a point cast's execution callback and never cleared, so it keeps the
        /// position of the last point cast that reached its event point.
        /// </summary>
        private Vector3? mCasterPointSave;
        private KeyValue mAbilitySpecial;
        private KeyValue mModifiers;
        private string mAbilityName;
        private AbilityBehavior mAbilityBehavior;
        private TargetFilter mCastTargetRestriction;
        /// <summary>
        /// Cooldown length in the same units as Time.deltaTime. It is halved for enemy-targeting
        /// abilities in Hard mode and can be overwritten through SetSpecialValue with the key
        /// "CoolDown".
        /// </summary>
        private float mCoolDown;
        private float mCooldownRemaining;
        /// <summary>
        /// True from InternalStartCoolDown until DelayCd finishes or ResetCooldown runs.
        /// </summary>
        private bool mIsBusy;
        private float mCastRange;
        private bool _isPassive;
        private string mAbilityCastAnimation;
        private string mAbilityTexture;
        /// <summary>
        /// True from a cast's start until its promise completes. Every CanDoAbility overload
        /// refuses while it is set.
        /// </summary>
        private bool mIsCaster;
        private ItemQuality mUnitRarity;
        private HashSet<string> mCustomKey;
        private ExpressionEvaluator mExpressionContext;
        /// <summary>
        /// Incremented each time a cooldown starts, which means once per completed cast. It is
        /// compared against mLimitCount.
        /// </summary>
        private int mCastCount;
        /// <summary>
        /// Starts at 1 and changes only through IncrementRevision.
        /// </summary>
        private int mRevision = 1;
        protected Dictionary<string, AbilityBinding> triggers = new Dictionary<string, AbilityBinding>();
        /// <summary>
        /// The default of -1, and any value of 0 or below, means unlimited casts, because the limit
        /// checks require a value above 0.
        /// </summary>
        private int mLimitCount = -1;
        private int mSlotIndex = -1;

        //冷却
        private Coroutine CoolDownCo;
        /// <summary>
        /// Key under which sprite flip and rotation are switched off for the length of a cast
        /// animation.
        /// </summary>
        private const string kAnimationCastabilityKey = "castability";
        private int mLevel = 0;
        
        private EventDispatcher _eventWrapper = new EventDispatcher();

        /// <summary>
        /// Unlike the Unit2 constructor, this one binds no caster, applies no passive modifiers and
        /// dispatches no created event. GetCaster returns null until ApplyPassiveModifiers is
        /// called, and the cast, range and cooldown methods all go through the caster.
        /// </summary>
        public Ability3(string abilityName, KeyValue keyValues,Item.Item item,int skillId=-1)
        {
            mAbilityName = abilityName;
            itemSource = item;
            mSlotIndex = skillId;
            Initialization(keyValues);
        }

        /// <summary>
        /// Initialization must run first so that mModifiers is parsed before passive modifiers are
        /// applied. The created event is dispatched last, once the ability is fully set up.
        /// </summary>
        public Ability3(string abilityName, KeyValue keyValues, Unit2 model,int skillId=-1) {
            mAbilityName = abilityName;
            mModel = model;
            mModelCaster = model;
            mSlotIndex = skillId;
            Initialization(keyValues);
            ApplyPassiveModifiers(model);
            SendCreatedEvt();
        }

       private void SendCreatedEvt() {
          _eventWrapper.Dispatch(Abilities2.Ability01,this,EventArgs.Empty);
       }
       private void SendDisposedEvt() {
          _eventWrapper.Dispatch(Abilities2.Ability02,this,EventArgs.Empty);
       }
        /// <summary>
        /// Walks the children in their stored order. When a key appears more than once, the later
        /// entry overwrites the earlier one.
        /// </summary>
        private void Initialization(KeyValue rKeyValues)
        {
            // The three target-filter parts are collected in locals and only combined into
            // TargetFilter after the loop.
            TargetTeam targetType = TargetTeam.None;//目标队伍
            UnitKind2 unitType = UnitKind2.None;//目标类型
            TargetFlag unitLabel = TargetFlag.None;
            foreach (KeyValue rKeyValue in rKeyValues.Children)
            {
                switch (rKeyValue.Key)
                {
                    case "AbilityBehavior":
                        mAbilityBehavior = TargetResolver.ParseBehavior(rKeyValues["AbilityBehavior"].Value);
                        _isPassive = ((mAbilityBehavior & AbilityBehavior.Passive) == AbilityBehavior.Passive);
                        break;
                    case "AbilityTexture":
                        mAbilityTexture = rKeyValue.Value;
                        break;
                    case "TargetTeam":
                        targetType = TargetResolver.ParseTeam(rKeyValue.Value);
                        break;
                    case "TargetType":
                        unitType = TargetResolver.ParseTypes(rKeyValue.Value);
                        break;
                    case "TargetFlag":
                        unitLabel = TargetResolver.ParseFlags(rKeyValue.Value);
                        break;
                    case "CastRange":
                        mCastRange = rKeyValue.GetFloat();
                        break;
                    case "CoolDown":
                        mCoolDown = rKeyValue.GetFloat();
                        // The halving depends on order: TargetTeam must come before CoolDown among
                        // the children, or targetType is still None at this point. For example, a
                        // CoolDown of 10 after TargetTeam Enemy in Hard mode becomes 5.
                        if (targetType == TargetTeam.Enemy && GameController.Instance.GameMode == GameMode.Hard) {
                            mCoolDown *= 0.5f;
                        }
                        break;
                    case "AbilityCastAnimation":
                        mAbilityCastAnimation = rKeyValue.Value;
                        break;
                    case "AbilitySpecial":
                        mAbilitySpecial = rKeyValue;
                        break;
                    case "Modifiers":
                        mModifiers = rKeyValue;
                        break;
                    case "Color":
                        mUnitRarity = (ItemQuality)rKeyValue.GetInt();
                        break;
                    case "LimitCount":
                        mLimitCount = rKeyValue.GetInt();
                        break;
                    default:
                        // Any other key starting with "On" (ordinal, case-sensitive) becomes a
                        // trigger binding that holds its own subtree. All other unknown keys are
                        // ignored.
                        if (rKeyValue.Key.StartsWith("On", StringComparison.Ordinal)) {
                            AbilityBinding abilityKeyValue = new AbilityBinding(this,rKeyValue.Key,rKeyValue);
                            triggers[rKeyValue.Key] = abilityKeyValue;
                        }
                        break;
                }

            }
            // Makes sure OnAbilityCreate and OnAbilityDestory always exist, with a null KeyValue
            // when the config has none, so GetTrigger for either key works until Release.
            if (!triggers.TryGetValue("OnAbilityCreate", out var abilityCreate)) {
                abilityCreate = new AbilityBinding(this,  "OnAbilityCreate",null);
                triggers["OnAbilityCreate"] = abilityCreate;
            }
            if (!triggers.TryGetValue("OnAbilityDestory", out var abilityDestory)) {
                abilityDestory = new AbilityBinding(this,  "OnAbilityDestory",null);
                triggers["OnAbilityDestory"] = abilityDestory;
            }

            mCastTargetRestriction = new TargetFilter(
                targetType,
                unitType,
                unitLabel,
                UnitKind2.None); 
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a key that was not configured.
        /// After Release clears the table, it throws even for the two guaranteed keys.
        /// </summary>
        public AbilityBinding GetTrigger(string key) {
            return triggers[key];
        }
        public void IncrementRevision()
        {
            this.mRevision ++;
        }
        public int GetRevision()
        {
            return this.mRevision;
        }
        public Unit2 GetCaster()
        {
            return mModel;
        }
        public Unit2 GetSourceUnit()
        {
            return mModelCaster;
        }
        /// <summary>
        /// Nullable.Value throws InvalidOperationException until some point cast has reached its
        /// execution point, so check HasTargetPoint first.
        /// </summary>
        public Vector3 GetTargetPoint()
        {
            return mCasterPointSave.Value;
        }
        public bool HasTargetPoint()
        {
            return mCasterPointSave != null;
        }

        /// <summary>
        /// Each check masks a single flag, so an ability whose behavior combines flags can answer
        /// true to more than one of these checks.
        /// </summary>
        public bool IsNoTarget()
        {
            return (mAbilityBehavior&AbilityBehavior.NoTarget)==AbilityBehavior.NoTarget;
        }
        public bool IsUnitTarget()
        {
            return (mAbilityBehavior&AbilityBehavior.Target)== AbilityBehavior.Target;
        }
        public bool IsPointTarget()
        {
            return (mAbilityBehavior&AbilityBehavior.Point)== AbilityBehavior.Point;
        }
        public bool IsPassiveBehavior() {
            return (mAbilityBehavior&AbilityBehavior.Passive) == AbilityBehavior.Passive;
        }

        /// <summary>
        /// Rebinds both caster fields. For each Modifiers child whose Passive value equals "true"
        /// in any letter case, it creates a modifier with the caster as both source and target and
        /// adds it to the caster's UnitModifierCmp when that component exists. Release later
        /// removes the same set.
        /// </summary>
        public void ApplyPassiveModifiers(Unit2 caster)
        {
            mModel = caster;
            mModelCaster = caster;
            if (mModifiers != null) {
                foreach (KeyValue kv in mModifiers.Children) {
                    var passive = kv["Passive"];
                    // Children that have no Passive entry, or any other value, are skipped here.
                    // They can still be created on demand through CreateModifier.
                    if (passive != null) {
                        bool isPassive = false;
                        if (string.Equals(passive.Value, "true", StringComparison.OrdinalIgnoreCase)) {
                            isPassive = true;
                        }

                        if (isPassive) {
                            Ability2 modifier = CreateModifier(caster, caster, kv.Key);
                            UnitModifierCmp gunit = caster.GetSceneComponent<UnitModifierCmp>();
                            if (gunit != null) {
                                gunit.AddModifier(modifier);
                            }
                        }
                    }
                }            
            }
        }
        /// <summary>
        /// Nothing here repeats the CanDoAbility checks, and the pending flag is set
        /// unconditionally, so callers check first. With no cast animation, the execution callback
        /// runs synchronously inside this call.
        /// </summary>
        public IPromise<bool> CastNoTarget() {
            _eventWrapper.Dispatch(Abilities2.Ability03, this, EventArgs.Empty);
            mIsCaster = true;
            IPromise<bool> promise = AnimcastAbilityAnimation(OnCastExecuted);
            Singleton<SoundManager>.Instance.PlayAttack(mModel.Rank, mModel.GetController().transform.position, Level);
            // OnCastComplete ignores the boolean result, so the cooldown and CastFinished follow
            // even when the promise yields false.
            promise.Then((_p) => OnCastComplete(_p));
            return promise;
        }
        public IPromise<bool> CastOnUnit(Unit2 target) {
            UnitEventArgs detectTargetEventArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(target);
            _eventWrapper.Dispatch(Abilities2.Ability04, this, detectTargetEventArgs);
            Utils.ObjectPool<UnitEventArgs>.Release(detectTargetEventArgs);
            mIsCaster = true;
            // Runs at the animation event point, or immediately when there is nothing to animate.
            // Its pooled args are released right after dispatch.
            IPromise<bool> promise = AnimcastAbilityAnimation(() => {
                UnitEventArgs executedEventArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(target);
                _eventWrapper.Dispatch(Abilities2.Ability11, this, executedEventArgs);
                Utils.ObjectPool<UnitEventArgs>.Release(executedEventArgs);
            });          
            Singleton<SoundManager>.Instance.PlayAttack(mModel.Rank, mModel.GetController().transform.position, Level);
            promise.Then((_p) => {
                mIsCaster = false;
                InternalStartCoolDown();                    
                _eventWrapper.Dispatch(Abilities2.Ability14, this, EventArgs.Empty);
            });  
            return promise;
        }
        public IPromise<bool> CastAtPoint(Vector3 pos) {
            PositionEventArgs pointEventArgs = Utils.ObjectPool<PositionEventArgs>.Get().Initialize(pos);
            _eventWrapper.Dispatch(Abilities2.Ability05, this, pointEventArgs);
            Utils.ObjectPool<PositionEventArgs>.Release(pointEventArgs);
            mIsCaster = true;
            IPromise<bool> promise = AnimcastAbilityAnimation(() => {
                // The target point is saved only when execution is reached, so a cast whose event
                // point never fires leaves the previous point in place.
                mCasterPointSave = pos;
                PositionEventArgs executedEventArgs = Utils.ObjectPool<PositionEventArgs>.Get().Initialize(pos);
                _eventWrapper.Dispatch(Abilities2.Ability12, this, executedEventArgs);
                Utils.ObjectPool<PositionEventArgs>.Release(executedEventArgs);
            });            
            Singleton<SoundManager>.Instance.PlayAttack(mModel.Rank, mModel.GetController().transform.position, Level);
            promise.Then((_p) => {
                mIsCaster = false;
                InternalStartCoolDown();                    
                _eventWrapper.Dispatch(Abilities2.Ability14, this, EventArgs.Empty);
            });  
            return promise;
        }

        /// <summary>
        /// Order matters here: a pending cast refuses silently, while a running cooldown also
        /// dispatches CastOnCooldown. The behavior must include NoTarget.
        /// </summary>
        public bool CanDoAbility() {
            if (mIsCaster) {
                return false;
            }
            if (mIsBusy) {
                _eventWrapper.Dispatch(Abilities2.Ability13, this, EventArgs.Empty);
                return false;
            }
            if ((mAbilityBehavior & AbilityBehavior.NoTarget) != AbilityBehavior.NoTarget) {
                Debug.Log("Ability behavior isn't NO_TARGET " + mAbilityName);
                return false;
            }
            // With a limit of 2, two completed casts make mCastCount 2, and 2 >= 2 refuses every
            // later cast.
            if (mLimitCount > 0 && mCastCount >= mLimitCount) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// This overload does not test behavior flags. It relies on the configured team, type and
        /// flag filter, judged between the caster and the target.
        /// </summary>
        public bool CanDoAbility(Unit2 target,bool checkRange =true) {
            if (mIsCaster) {
                return false;
            }
            if (mIsBusy) {
                return false;
            }
            if (!mCastTargetRestriction.IsTargetType(GetCaster(), target)) {
                return false;
            }
            
            // Distances are compared squared: with a range of 5 and a distance of 6, 36 > 25
            // refuses the cast. A range of 0 or less, or checkRange false, skips the test.
            if (checkRange && mCastRange > 0 && GetCaster().GetSceneComponent<ModelCmp>().SqrUnitDistance(target) > mCastRange * mCastRange) {
                return false;
            }
            if (mLimitCount > 0 && mCastCount >= mLimitCount) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Requires the Point behavior flag, then applies the same squared range test and use limit
        /// as the unit overload.
        /// </summary>
        public bool CanDoAbility(Vector3 point,bool checkRange=true) {
            if (mIsCaster) {
                return false;
            }
            if (mIsBusy) {
                return false;
            }
            if ((mAbilityBehavior & AbilityBehavior.Point) != AbilityBehavior.Point) {
                Debug.Log("Ability behavior isn't ABILITY_BEHAVIOR_POINT");
                return false;
            }
            if (checkRange && mCastRange > 0 && GetCaster().GetSceneComponent<ModelCmp>().SqrUnitDistance(point) > mCastRange * mCastRange) {
                Debug.Log("Point isn't in range");
                return false;
            }
            if (mLimitCount > 0 && mCastCount >= mLimitCount) {
                return false;
            }
            return true;
        }

        public bool IsCastPending() {
            return mIsCaster;
        }
        public bool IsCoolingDown() {
            return mIsBusy;
        }
        /// <summary>
        /// Only the range part of CanDoAbility. A range of 0 or less counts every target as in
        /// range.
        /// </summary>
        public bool IsTargetInCastRange(Unit2 target) {
            if (mCastRange > 0 && GetCaster().GetSceneComponent<ModelCmp>().SqrUnitDistance(target) > mCastRange * mCastRange) {
                return false;
            }
            return true;
        }
        public bool IsTargetInCastRange(Vector3 point) {
            if (mCastRange > 0 && GetCaster().GetSceneComponent<ModelCmp>().SqrUnitDistance(point) > mCastRange * mCastRange) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both fallback paths, no animation name or no ModelSpineCmp, invoke the callback
        /// synchronously and return an already resolved true promise.
        /// </summary>
        private IPromise<bool> AnimcastAbilityAnimation(Action onCestPoint) {
            if (string.IsNullOrEmpty(mAbilityCastAnimation)) {
                if(onCestPoint!=null)onCestPoint.Invoke();
                return Promise2<bool>.Resolved(true);
            }

            ModelSpineCmp modelSpine = mModel.GetSceneComponent<ModelSpineCmp>();
            if (modelSpine) {
                // Flip and rotation stay off from the start of the animation until its event
                // point, where they are restored before the execution callback runs.
                modelSpine.ToggleFlip(kAnimationCastabilityKey,false);
                modelSpine.ToggleRotation(kAnimationCastabilityKey,false);
                return modelSpine.PlayAnimationWithEvent(mAbilityCastAnimation, () => {
                        modelSpine.ToggleFlip(kAnimationCastabilityKey, true);
                        modelSpine.ToggleRotation(kAnimationCastabilityKey, true);
                        if (onCestPoint != null) onCestPoint.Invoke();
                    }, true, 1f, true)
                    .Then((p) => {
                        // A false result re-enables flip and rotation here, so they are enabled
                        // again whether or not the event point ran.
                        if (!p) {
                            modelSpine.ToggleFlip(kAnimationCastabilityKey, true);
                            modelSpine.ToggleRotation(kAnimationCastabilityKey, true);
                        }
                    });
            }
            else {
                if(onCestPoint!=null)onCestPoint.Invoke();
                return Promise2<bool>.Resolved(true);
            }
        }

        /// <summary>
        /// Marks the ability busy, counts the cast, restarts elapsed time from 0 and reports the
        /// full length to CooldownStarted. The coroutine runs on the caster controller's
        /// MonoBehaviour.
        /// </summary>
        private void InternalStartCoolDown() {
            mIsBusy = true;
            mCastCount++;
            mCooldownRemaining =0;
            if (CooldownStarted != null) {
                CooldownStarted.Invoke(mCoolDown);
            }
            var unit = GetCaster().GetController();
            // Stopping the old coroutine keeps two loops from adding deltaTime to the same
            // counter.
            if (CoolDownCo != null) {
                unit.StopCoroutine(CoolDownCo);
            }
            CoolDownCo=unit.StartCoroutine(DelayCd());
        }

        /// <summary>
        /// Stops any running timer and clears the busy state at once. CooldownChanged receives the
        /// full length before the counter is zeroed.
        /// </summary>
        public void ResetCooldown() {
            if (CoolDownCo != null) {
                GetCaster().GetController().StopCoroutine(CoolDownCo);
                CoolDownCo = null;
            }
            if (CooldownChanged != null) {
                CooldownChanged.Invoke(mCoolDown);
            }
            mIsBusy = false;
            mCooldownRemaining = 0;
        }
        /// <summary>
        /// Adds time through the clamping setter. For example, a cooldown of 8 with 2 elapsed,
        /// advanced by 3, reports 5; advanced by 10, it reports 8 and DelayCd finishes on its next
        /// frame.
        /// </summary>
        public void AdvanceCooldown(float coolDownTime) {
            CooldownProgress += coolDownTime;
            if (CooldownChanged != null) {
                CooldownChanged.Invoke(CooldownProgress);
            }
        }

        /// <summary>
        /// Reads mCoolDown on every frame, so changing it mid-cooldown moves the end point. With a
        /// cooldown of 0 the loop never runs, and because Unity runs a coroutine up to its first
        /// yield inside StartCoroutine, the busy flag clears during InternalStartCoolDown itself.
        /// </summary>
        private IEnumerator DelayCd() {
            while (mCooldownRemaining < mCoolDown) {
                mCooldownRemaining += Time.deltaTime;
                yield return null;
            }

            CoolDownCo = null;
            mIsBusy = false;
        }

        /// <summary>
        /// Looks the key up in the Modifiers block. When it is missing, this logs an error and
        /// returns null, and callers such as ApplyPassiveModifiers pass that result on.
        /// </summary>
        public Ability2 CreateModifier(Unit2 model,Unit2 target, string modifierKey) {
            KeyValue modifierKeyValues = mModifiers[modifierKey];
            if (modifierKeyValues != null) {
                return Ability2.Create(model, target, modifierKey,this,modifierKeyValues);
            }
            else {
                Debug.LogError("kv == null,"+modifierKey);
            }
            return null;
        }

        /// <summary>
        /// Dispatches the disposed event first, then disposes and clears every trigger binding. It
        /// then removes only the passive modifiers that ApplyPassiveModifiers would have added.
        /// </summary>
        public void Release() {
            SendDisposedEvt();
            foreach (var pair in triggers) {
                pair.Value.Dispose();
            }
            triggers.Clear();
            if (mModifiers != null) {
                var unitModifierCmp = GetCaster().GetSceneComponent<UnitModifierCmp>();
                foreach (KeyValue kv in mModifiers.Children) {
                    var passive = kv["Passive"];
                    if (passive != null) {
                        bool isPassive = false;
                        if (string.Equals(passive.Value, "true", StringComparison.OrdinalIgnoreCase)) {
                            isPassive = true;
                        }

                        if (isPassive) {
                            // Removes modifiers matched by name, this ability and the current
                            // caster together, so modifiers of the same name from other abilities
                            // or casters stay.
                            unitModifierCmp.RemoveModifierByNameAndAbilityAndCaster(kv.Key, this, GetCaster());
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Adds or removes a named marker. The set is created on first use, so HasFlag is false for
        /// every key until a flag is saved.
        /// </summary>
        public void SetFlag(string propertyKey, bool isSave) {
            if (mCustomKey == null) {
                mCustomKey = new HashSet<string>();
            }

            if (isSave) {
                mCustomKey.Add(propertyKey);
            }
            else {
                mCustomKey.Remove(propertyKey);
            }
        }

        public bool HasFlag(string propertyKey) {
            if (mCustomKey == null) {
                return false;
            }
            return mCustomKey.Contains(propertyKey);
        }

        private AbilityBlackboard mCustomProperties = null;

        /// <summary>
        /// The blackboard is created on first write. GetData returns null for every key before any
        /// SetData.
        /// </summary>
        public void SetData(string propertyKey, object value) {
            if (mCustomProperties == null) {
                mCustomProperties = new AbilityBlackboard();
            }
            mCustomProperties.Set(propertyKey,value);
        }

        public object GetData(string propertyKey) {
            if (mCustomProperties == null) {
                return null;
            }

            return mCustomProperties.Get(propertyKey);
        }  
       

        /// <summary>
        /// Overwrites the value in AbilitySpecial in place, so later TryGetSpecial reads return the
        /// new value. Keys that are not configured are ignored.
        /// </summary>
        public void SetSpecialValue(string key, int value) {
            KeyValue kv = mAbilitySpecial[key];
            if (kv != null) {
                kv.Set(value);
            }
        }
        public void SetSpecialValue(string key, string value) {
            KeyValue kv = mAbilitySpecial[key];
            if (kv != null) {
                kv.Set(value);
            }
        }
        public void SetSpecialValue(string key, float value) {
            // "CoolDown" bypasses AbilitySpecial and replaces the cooldown length directly, which
            // also affects a cooldown already running.
            if (key == "CoolDown") {
                mCoolDown = value;
                return;
            }
            KeyValue kv = mAbilitySpecial[key];
            if (kv != null) {
                kv.Set(value);
            }
        }

        /// <summary>
        /// Parses the expression with the B83 ExpressionEvaluator, binds one placeholder from game
        /// state, evaluates it and converts the result to T with Convert.ChangeType. The evaluator
        /// is created lazily and reused across calls.
        /// </summary>
        private T ApplySpecialValue<T>(string v) {
            if (mExpressionContext == null) {
                mExpressionContext = new ExpressionEvaluator();
            }
            ParsedExpression members = mExpressionContext.Parse(v); 
            // The placeholders are checked in this order as an else-if chain, so only the first
            // match gets a value. An expression that uses two placeholders has the second one left
            // unbound.
            if (v.Contains("$ITEM_LEVEL")) {
                members.MemberMap["$ITEM_LEVEL"].value = itemSource.Level;
            }
            else if (v.Contains("$WEAPON_DAMAGE")) {
                if (mModel.GetSceneComponent<WeaponCmp>()) {
                    WeaponItem weapon= mModel.GetSceneComponent<WeaponCmp>().GetWeapon(0);
                    var hasDealSet = false;
                    // A weapon item that owns this ability supplies its own damage. Otherwise the
                    // damage comes from weapon slot 0 of the caster's WeaponCmp.
                    if (itemSource != null && itemSource.ItemType == ItemKind.Weapon) 
                    {
                        WeaponItem wp = (WeaponItem)itemSource;
                        if (wp != null)
                        {
                            members.MemberMap["$WEAPON_DAMAGE"].value = wp.Damage;
                            hasDealSet = true;
                        }
                    }

                    if (!hasDealSet)
                    {
                        members.MemberMap["$WEAPON_DAMAGE"].value = weapon.Damage;
                    }
                   
                }
                else {
                    // Casters without a WeaponCmp fall back to their Damage2 value, and the
                    // placeholder stays unbound when that is missing too.
                    Damage2 commandInfo = mModel.FindComponent<Damage2>();
                    if (commandInfo != null) {
                        members.MemberMap["$WEAPON_DAMAGE"].value = commandInfo.Value;
                    }
                }
            }
            else if (v.Contains("$CASTER_ATTACK")) {
                Damage2 commandInfo = mModel.FindComponent<Damage2>();
                if (commandInfo != null) {
                    members.MemberMap["$CASTER_ATTACK"].value = commandInfo.Value;
                }
            }
            else if (v.Contains("$CHAPTER_UPPER")) {
                members.MemberMap["$CHAPTER_UPPER"].value =MapSystem.Instance2.ChapterIndex;
            }
            return (T)Convert.ChangeType(members.Value, typeof(T));
        }


        /// <summary>
        /// Returns true whenever the key exists, and value is overwritten only in that case. It
        /// throws if the text is neither a number nor a valid expression.
        /// </summary>
        public bool TryGetSpecialInt(string key, ref int value) {
            if (mAbilitySpecial != null) {
                var kv = mAbilitySpecial[key];
                if (kv != null) {
                    string splspecialValue;
                    // Space-separated values are per-chapter lists chosen by ChapterIndex minus
                    // one, clamped to the list. For "10 20 30": chapter 2 gives "20", chapter 5
                    // clamps to "30", and chapter 0 clamps to "10".
                    if (kv.Value.Contains(" ")) {
                    //T 1 2
                        string[] subValues = kv.Value.Split(' ');
                        int index = MapSystem.Instance2.ChapterIndex - 1;
                        index = Mathf.Clamp(index, 0, subValues.Length- 1);
                        splspecialValue = subValues[index];
                    }
                    else {
                        splspecialValue = kv.Value;
                    }

                    // A chosen entry containing "$" is evaluated as an expression; any other entry
                    // is parsed as a plain number.
                    if (splspecialValue.Contains("$")) {
                        value = ApplySpecialValue<int>(splspecialValue);
                    }
                    else {
                        value = Int32.Parse(splspecialValue);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same selection and expression rules as TryGetSpecialInt, with float.Parse for plain
        /// numbers.
        /// </summary>
        public bool TryGetSpecialFloat(string key, ref float value) {
            if (mAbilitySpecial != null) {
                var kv = mAbilitySpecial[key];
                if (kv != null) {
                    string splspecialValue;
                    if (kv.Value.Contains(" ")) {
                        //T 1 2
                        string[] subValues = kv.Value.Split(' ');
                        int index = MapSystem.Instance2.ChapterIndex - 1;
                        index = Mathf.Clamp(index, 0, subValues.Length- 1);
                        splspecialValue = subValues[index];
                    }
                    else {
                        splspecialValue = kv.Value;
                    }

                    if(splspecialValue.Contains("$")) {
                        value = ApplySpecialValue<float>(splspecialValue);
                    }
                    else {
                        value = float.Parse(splspecialValue);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same per-chapter selection. Only "true" in any letter case gives true, and the
        /// method returns true whenever the key exists.
        /// </summary>
        public bool TryGetSpecialBool(string key, ref bool value) {
            if (mAbilitySpecial != null) {
                var kv = mAbilitySpecial[key];
                if (kv != null) {
                    if (kv.Value.Contains(" ")) {
                        //T 1 2
                        string[] subValues = kv.Value.Split(' ');
                        int index = MapSystem.Instance2.ChapterIndex - 1;
                        index = Mathf.Clamp(index, 0, subValues.Length- 1);
                        value = string.Equals(subValues[index], "true", StringComparison.OrdinalIgnoreCase);
                        return true;
                    }
                    else {
                        value = string.Equals(kv.Value, "true", StringComparison.OrdinalIgnoreCase);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Copies the raw text without chapter selection or expression evaluation. The result is
        /// false on every path, and value is unchanged when AbilitySpecial or the key is missing.
        /// </summary>
        public bool TryGetSpecialString(string key, ref string value) {
            if (mAbilitySpecial != null) {
                var kv = mAbilitySpecial[key];
                if (kv != null) {
                    value = kv.Value;
                }
            }
            return false;
        }
        

        #region HeroAbility


        /// <summary>
        /// A value containing "%" is treated as a reference: its first character is dropped and the
        /// rest is looked up in AbilitySpecial, so "%damage" reads the special key "damage".
        /// </summary>
        public bool TryGetInt(KeyValue kv, ref int value) {
            if (kv != null) {
                if (kv.Value.Contains("%")) {
                    return TryGetSpecialInt(kv.Value.Substring(1), ref value);
                }
                return kv.TryGet(out value);
            }
            return false;
        }

        public bool TryGetFloat(KeyValue kv, ref float value) {
            if (kv != null) {
                if (kv.Value.Contains("%")) {

                    return TryGetSpecialFloat(kv.Value.Substring(1), ref value);
                }
                return kv.TryGet(out value);
            }
            return false;
        }

        /// <summary>
        /// Only "true", "TRUE" and "1" give true. An empty value returns false and leaves value
        /// untouched, while any other text, including "True", sets false and also returns false.
        /// </summary>
        public bool TryGetBool(KeyValue kv, ref bool value) {
            if (kv != null) {
                if (kv.Value.Contains("%")) {

                    return TryGetSpecialBool(kv.Value.Substring(1), ref value);
                }
                switch (kv.Value) {
                    case "true":
                        value = true;
                        return true;
                    case "TRUE":
                        value = true;
                        return true;
                    case "1":
                        value = true;
                        return true;
                    case "":
                        return false;
                    case null:
                        return false;
                    default:
                        value = false;
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true for any non-null kv, even when a "%" reference found no special value and
        /// value kept its old content.
        /// </summary>
        public bool TryGetString(KeyValue kv, ref string value) {
            if (kv != null) {
                if (kv.Value.Contains("%")) {
                    TryGetSpecialString(kv.Value.Substring(1), ref value);
                }
                else {
                    value = kv.Value;
                }
                return true;
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Dispatches any key with this ability as sender, including the keys that the cast methods
        /// never raise.
        /// </summary>
        public void RaiseEvent(EventKey stingVal, EventArgs eventArgs) {
            _eventWrapper.Dispatch(stingVal, this, eventArgs);
        }
        /// <summary>
        /// Removes every listener registered for the given target object across all event keys.
        /// </summary>
        public void UnregisterListener(object key) {
            _eventWrapper.RemoveListenersForTarget(key);
        }
        
        #region Equals

        /// <summary>
        /// Equality is reference identity only, so two instances built from the same definition are
        /// never equal.
        /// </summary>
        public bool Equals(Ability3 other) {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return false;
        }

        #endregion

        
       
        /// <summary>
        /// Execution callback for no-target casts; the unit and point casts use inline lambdas
        /// instead.
        /// </summary>
        void OnCastExecuted() {
            _eventWrapper.Dispatch(Abilities2.Ability10, this, EventArgs.Empty);   
        }
        /// <summary>
        /// Shared completion step for no-target casts: clears the pending flag, then starts the
        /// cooldown before dispatching CastFinished, so finished handlers already see IsCoolingDown
        /// as true.
        /// </summary>
        void OnCastComplete(  bool isComplete) {
            mIsCaster = false;                    
            InternalStartCoolDown();  
            _eventWrapper.Dispatch(Abilities2.Ability14,this,EventArgs.Empty);
        }

        

    }
}
