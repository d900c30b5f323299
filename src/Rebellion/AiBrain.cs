/*
 * Runs a unit's AI as a state machine built from JSON. Init chooses the JSON (a per-rank asset for
 * pets and creeps, otherwise the Text field), ParseJson stores it, and BuildStates turns its
 * states into AiPlan objects whose actions and decisions are created by reflection from their
 * names. After ResumeAi resets every behaviour and transition and starts at the first state,
 * Update ticks the AiAgent context at a fixed interval. An Inactive, Needactive or Active flag
 * gates all of this, and damage and friend deaths reach the AI through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Rebellion;
using Rebellion.AssetBundles;
using Geometry;
using LitJson;
namespace Rebellion
{
    public class AiBrain : UnitComponent, IInitializable, IBulletEvents
    {
        [HideInInspector]
        public AiAgent Context;
        [HideInInspector]
        public AiPlan[] States;
        public TextAsset Text;
        /// <summary>
        /// Seconds between context updates; BuildStates replaces it when the JSON has an interval
        /// value.
        /// </summary>
        float interval = 0.1f;
        float elapsed = 0;
        AiState state;
        Unit2 unit;
        /// <summary>
        /// Allies tracked until their DeathComponent reports a death.
        /// </summary>
        List<Unit2> friends = new List<Unit2>();
        JsonData jdBtActionData;
        public Unit2 Unit { get => unit; set => unit = value; }
        public List<Unit2> Friends => friends;
        bool hasAttackAction;
        public bool HasAttackAction { get => hasAttackAction; private set => hasAttackAction = value; }

        /// <summary>
        /// Subscribes to the death event so that the friend removes itself when it dies. Adding the
        /// same friend twice adds both the handler and the list entry twice.
        /// </summary>
        public void AddFriend(Unit2 friend)
        {
            friend.GetSceneComponent<DeathComponent>().Died += OnFriendDied;
            friends.Add(friend);
        }
        void OnFriendDied(Unit2 friend)
        {
            friend.GetSceneComponent<DeathComponent>().Died -= OnFriendDied;
            (friends).Remove(friend);
        }
        protected override void Awake()
        {
            base.Awake();
            // Starting elapsed at the full interval makes the first active Update tick the context
            // at once rather than one interval later.
            elapsed = interval;
        }
        /// <summary>
        /// Rebuilds the plans only when there was no previous unit, the rank changed, or the
        /// context or plans are missing; otherwise it reuses the existing ones. In every case it
        /// rebinds the damage handler and sets Needactive, so the next Update calls ResumeAi.
        /// </summary>
        public void Init(Unit2 unit)
        {
            var previous = Unit;
            Unit = unit;
            if (previous == null || previous.Rank != unit.Rank || Context == null || States == null)
            {
                // Pets and creeps use the AI asset named in their rank's config. The Text field is
                // the fallback when that name is empty or the asset does not load.
                if (unit.Kind == UnitKind2.Pet)
                {
                    PetData dict = ConfigManager.Instance.GetPetData(unit.Rank);
                    if (!string.IsNullOrEmpty(dict.AI))
                    {
                        TextAsset asset = AssetBundleManager.LoadAsset<TextAsset>(dict.AI);
                        if (asset)
                        {
                            ParseJson(asset.text);
                        }
                        else
                        {
                            ParseJson(Text.text);
                        }
                    }
                    else
                    {
                        ParseJson(Text.text);
                    }
                }
                else if (unit.Kind == UnitKind2.Creep)
                {
                    CreepData dict = ConfigManager.Instance.GetCreepData(unit.Rank);
                    if (!string.IsNullOrEmpty(dict.AI))
                    {
                        TextAsset asset = AssetBundleManager.LoadAsset<TextAsset>(dict.AI);
                        if (asset)
                        {
                            ParseJson(asset.text);
                        }
                        else
                        {
                            ParseJson(Text.text);
                        }
                    }
                    else
                    {
                        ParseJson(Text.text);
                    }
                }
                else
                {
                    ParseJson(Text.text);
                }
                BuildStates();
            }
            HurtBaseCmp hurt = Unit.GetSceneComponent<HurtBaseCmp>();
            // Removing the handler before adding it keeps exactly one subscription when Init runs
            // again on the same unit.
            hurt.BeforeDamage -= OnBeforeDamage;
            hurt.BeforeDamage += OnBeforeDamage;
            state = AiState.Needactive;
        }
        void OnBeforeDamage(Unit2 unit, DamageInfo damage)
        {
            // OnDamaged in the agent's memory is optional and receives the context whenever the
            // unit's BeforeDamage event fires.
            if (Context != null && Context.Memory.OnDamaged != null)
            {
                Context.Memory.OnDamaged(Context);
            }
        }
        /// <summary>
        /// A Needactive frame only calls ResumeAi, so ticking starts on the following frame. Each
        /// tick passes the whole accumulated time: with a 0.1 interval and 0.033 s frames, elapsed
        /// runs 0.033, 0.066, 0.099 and 0.132, and the tick gets 0.132.
        /// </summary>
        void Update()
        {
            if (state == AiState.Inactive)
            {
                return;
            }
            if (state == AiState.Needactive)
            {
                ResumeAi();
                return;
            }
            elapsed += Time.deltaTime;
            if (elapsed >= interval)
            {
                if (Context != null)
                {
                    Context.Update(elapsed);
                }
                elapsed = 0;
            }
        }

        /// <summary>
        /// Creates a fresh agent linked back to this brain and drops the plans. BuildStates calls
        /// this first so that new actions and decisions enter the new context.
        /// </summary>
        public void ClearAI()
        {
            Context = new AiAgent();
            Context.Brain = this;
            States = null;
        }
        /// <summary>
        /// Does nothing while the plans are missing, so a failed build leaves the brain in
        /// Needactive and retrying every frame. Otherwise it resets the agent and every behaviour
        /// and transition of every plan, then restarts from States[0].
        /// </summary>
        public void ResumeAi()
        {
            if (Context == null || States == null)
            {
                return;
            }
            Context.Reset();
            for (int i = 0; i < States.Length; i++)
            {
                Geometry.AiPlan plan = States[i];
                for (int j = 0; j < plan.Behaviours.Length; j++)
                {
                    plan.Behaviours[j].Reset(Context);
                }
                for (int j = 0; j < plan.Transitions.Length; j++)
                {
                    plan.Transitions[j].Reset(Context);
                }
            }
            Context.CurrentState = States[0];
            state = AiState.Active;
        }
        public void StopAi()
        {
            state = AiState.Inactive;
        }

        /// <summary>
        /// Creates the type Rebellion.&lt;name&gt;Action from this assembly through its
        /// parameterless constructor. CreateInstance returns null when no such type exists, and
        /// that case is logged.
        /// </summary>
        Geometry.AiAction CreateAction(string name)
        {
            Geometry.AiAction action = (Geometry.AiAction)Assembly.GetExecutingAssembly().CreateInstance("Rebellion." + name + "Action");
            if (action == null)
            {
                Debug.LogError("not find action:" + name);
            }
            return action;
        }
        /// <summary>
        /// Same lookup for Rebellion.&lt;name&gt;Decision, but without logging; BuildStates logs a
        /// missing decision itself.
        /// </summary>
        Geometry.BehaviourNode CreateDecision(string name)
        {
            return (Geometry.BehaviourNode)Assembly.GetExecutingAssembly().CreateInstance("Rebellion." + name + "Decision");
        }
        void ParseJson(string json)
        {
            jdBtActionData = JsonMapper.ToObject(json);
        }
        /// <summary>
        /// Works in two passes. The first creates every plan with its name, so that the second can
        /// resolve transition targets by name, including states that come later. If any action or
        /// decision type is missing, it returns early with States set to null.
        /// </summary>
        void BuildStates()
        {
            ClearAI();
            JsonData statesData;
            jdBtActionData.TryGetValue("states", out statesData);
            States = new Geometry.AiPlan[statesData.Count];
            for (int i = 0; i < statesData.Count; i++)
            {
                JsonData stateData = statesData[i];
                Geometry.AiPlan newPlan = new Geometry.AiPlan();
                JsonData data;
                stateData.TryGetValue("name", out data);
                newPlan.Name = (string)data;
                States[i] = newPlan;
            }
            for (int i = 0; i < statesData.Count; i++)
            {
                JsonData stateData = statesData[i];
                Geometry.AiPlan plan = States[i];
                JsonData data;
                stateData.TryGetValue("runtime", out data);
                // The runtime value is optional, and when present it becomes the plan's Duration.
                if (data != null)
                {
                    plan.Duration = data.ToFloat();
                }
                stateData.TryGetValue("actions", out data);
                plan.Behaviours = new Geometry.AiAction[data.Count];
                for (int j = 0; j < data.Count; j++)
                {
                    JsonData itemData = data[j];
                    JsonData actionName;
                    itemData.TryGetValue("name", out actionName);
                    Geometry.AiAction action = CreateAction((string)actionName);
                    if (action == null)
                    {
                        States = null;
                        return;
                    }
                    // Becomes true once any action in any state is an AttackAction, and stays
                    // true.
                    this.HasAttackAction = action is AttackAction || this.HasAttackAction;
                    action.LoadParameters(itemData);
                    action.OnEnter(Context);
                    plan.Behaviours[j] = action;
                }
                stateData.TryGetValue("transitinos", out data);
                plan.Transitions = new Geometry.TransitionBase[data.Count];
                for (int j = 0; j < data.Count; j++)
                {
                    JsonData itemData = data[j];
                    JsonData nextsData;
                    // A transition with a nexts object is weighted and random: each key names a
                    // target state and its value is that state's weight. For example,
                    // {"Idle":1,"Chase":3} gives states [Idle, Chase] and weights [1, 3]. A key
                    // that matches no state leaves its trailing slot null with weight 0.
                    if (itemData.TryGetValue("nexts", out nextsData))
                    {
                        Geometry.PrabilityTransition probabilityTransition = new Geometry.PrabilityTransition();
                        JsonData priorityData;
                        if (itemData.TryGetValue("priority", out priorityData))
                        {
                            // Priority stays 0 when the JSON has no priority value.
                            probabilityTransition.priority = (int)priorityData;
                        }
                        ICollection<string> keys = nextsData.Keys;
                        probabilityTransition.states = new Geometry.AiPlan[keys.Count];
                        probabilityTransition.prabilities = new float[keys.Count];
                        int count = 0;
                        foreach (string key in keys)
                        {
                            JsonData weightData;
                            if (nextsData.TryGetValue(key, out weightData))
                            {
                                for (int k = 0; k < States.Length; k++)
                                {
                                    if (States[k].Name == key)
                                    {
                                        probabilityTransition.states[count] = States[k];
                                        probabilityTransition.prabilities[count++] = weightData.ToFloat();
                                        break;
                                    }
                                }
                            }
                        }
                        plan.Transitions[j] = probabilityTransition;
                    }
                    else
                    {
                        // Otherwise the transition has one target. An optional decision object
                        // names a Rebellion.<name>Decision that loads its settings from that
                        // object; with no decision object, an AlwaysAvailableNode is used.
                        Geometry.Transition transition = new Geometry.Transition();
                        JsonData decisionData;
                        JsonData nameData;
                        if (itemData.TryGetValue("decision", out decisionData))
                        {
                            decisionData.TryGetValue("name", out nameData);
                            Geometry.BehaviourNode decision = CreateDecision((string)nameData);
                            if (decision == null)
                            {
                                Debug.LogError("not find decision:" + (string)nameData);
                                States = null;
                                return;
                            }
                            decision.LoadFromJson(decisionData);
                            decision.OnEnter(Context);
                            transition.decision = decision;
                        }
                        else
                        {
                            transition.decision = new Geometry.AlwaysAvailableNode();
                        }
                        itemData.TryGetValue("next", out nameData);
                        string nextName = (string)nameData;
                        bool found = false;
                        for (int k = 0; k < States.Length; k++)
                        {
                            if (States[k].Name == nextName)
                            {
                                transition.next = States[k];
                                found = true;
                                break;
                            }
                        }
                        // An unknown next name is logged, but the transition is still stored with
                        // next unset.
                        if (!found)
                        {
                            Debug.LogError("not find next state name:" + nextName);
                        }
                        plan.Transitions[j] = transition;
                    }
                }
                plan.Initialize();
            }
            // The top-level name becomes the context Tag and interval replaces the tick interval;
            // both are optional.
            Context.CurrentState = States[0];
            JsonData extra;
            jdBtActionData.TryGetValue("name", out extra);
            if (extra != null)
            {
                Context.Tag = (string)extra;
            }
            jdBtActionData.TryGetValue("interval", out extra);
            if (extra != null)
            {
                interval = extra.ToFloat();
            }
        }

        /// <summary>
        /// Death stops ticking until ResumeAi, which a later Init triggers through Needactive,
        /// makes the brain active again.
        /// </summary>
        public void OnDead(Unit2 unit, Unit2 killer)
        {
            StopAi();
        }
        /// <summary>
        /// Needactive means the next Update resets the AI and starts it.
        /// </summary>
        public enum AiState : int
        {
            Inactive,
            Needactive,
            Active,
        }
    }
}
