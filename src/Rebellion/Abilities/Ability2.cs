/*
 * Implements a modifier that a unit carries, built from a KVLib.KeyValue block and running its own
 * lifetime on the affected unit's controller. Create picks the class from the data, and the
 * constructor reads each child key into fields, property and state tables, and "On" trigger
 * handlers. Activate then starts the duration and think coroutines, raises the start token, spawns
 * the visual effect and attaches the status icon. Every public event is stored in one
 * EventDispatcher under a ModifierTokens key. Expiry, a stack reaching zero, or the source's
 * Disposing event hands the modifier to UnitModifierCmp.RemoveModifier, and Remove stops
 * coroutines and effects and clears the tables.
 */
using System;
namespace Rebellion.Abilities
{
	/// <summary>
	/// Equality through IEquatable compares host, caster and key, so two separate instances can
	/// count as equal; see Equals below.
	/// </summary>
	public class Ability2 : IEquatable<global::Rebellion.Abilities.Ability2>
	{
		/// <summary>
		/// Maps the operation suffix of a property key to an AbilityOperation. It is filled once by
		/// the static constructor and only read by ParseProperties.
		/// </summary>
		private static global::System.Collections.Generic.Dictionary<string, global::Rebellion.Abilities.AbilityOperation> operationsByName;
		/// <summary>
		/// Maps the stat segment of a property key, the text between the prefix and the operation
		/// suffix, to a StatType.
		/// </summary>
		private static global::System.Collections.Generic.Dictionary<string, global::Rebellion.StatType> statsByName;
		/// <summary>
		/// Maps the text after the state key prefix to a UnitState2, for ParseStates.
		/// </summary>
		private static global::System.Collections.Generic.Dictionary<string, global::Rebellion.UnitState2> statesByName;
		/// <summary>
		/// Keyed by the data key that starts with "On"; a repeated key replaces the earlier entry.
		/// Remove disposes every handler and empties the map.
		/// </summary>
		protected global::System.Collections.Generic.Dictionary<string, global::Rebellion.Abilities.EventAbility> TriggerHandlers = new global::System.Collections.Generic.Dictionary<string, global::Rebellion.Abilities.EventAbility>();
		protected global::Rebellion.Unit2 CasterUnit;
		protected global::Rebellion.Unit2 AffectedUnit;
		/// <summary>
		/// May be null. When set, Duration, ThinkInterval, Stack and property text are resolved
		/// through its TryGet methods instead of read raw, and Equals compares it.
		/// </summary>
		protected global::Rebellion.Abilities.Ability3 ModifierSource;
		protected global::Rebellion.Abilities.ModifierTarget Target;
		/// <summary>
		/// Null until ParseProperties or SetProperty runs. Keyed by stat, so only one operation and
		/// value can be held per stat.
		/// </summary>
		protected global::System.Collections.Generic.Dictionary<global::Rebellion.StatType, global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType>> Properties;
		/// <summary>
		/// Null until ParseStates or SetState runs. Remove keeps the keys but sets every entry's
		/// Enabled to false.
		/// </summary>
		protected global::System.Collections.Generic.Dictionary<global::Rebellion.UnitState2, global::Rebellion.Abilities.ImmunityEntry> States;
		protected string Key;
		/// <summary>
		/// A value of -1 or any value at or below zero means no timer: Activate starts
		/// DurationRoutine only when Duration is above zero.
		/// </summary>
		protected float Duration = -1f;
		/// <summary>
		/// Reset to zero when DurationRoutine starts, then grows by Time.deltaTime each frame until
		/// it reaches the scaled duration.
		/// </summary>
		protected float Elapsed = 0f;
		/// <summary>
		/// Scales the lifetime each frame in DurationRoutine: Duration 4 with multiplier 1.5
		/// expires once Elapsed reaches 6 seconds. A change made mid-run applies on the next frame.
		/// </summary>
		private float durationMultiplier = 1f;
		/// <summary>
		/// At or below zero, no think loop is started; above zero it is the wait between Ticked
		/// dispatches.
		/// </summary>
		protected float ThinkInterval = -1f;
		/// <summary>
		/// ReduceStack removes the modifier only when Stack lands exactly on zero. From this
		/// default of -1, a call with 1 gives -2, and later calls move further from zero.
		/// </summary>
		protected int Stack = -1;
		protected bool Passive = false;
		/// <summary>
		/// Starts true, so a status icon appears only when the data sets Hidden to false and
		/// TextureName is not empty.
		/// </summary>
		private bool isHidden = true;
		private string textureName;
		protected bool Permanent = false;
		protected global::Rebellion.Abilities.AbilityAttribute Attributes;
		protected string EffectName;
		protected global::Rebellion.AttachMode EffectAttachType;
		protected global::System.Collections.Generic.List<global::Rebellion.BaseEffect> SpawnedEffects;
		/// <summary>
		/// Started on the affected unit's controller; kept so that Remove can stop it there.
		/// </summary>
		private global::UnityEngine.Coroutine thinkCoroutine;
		/// <summary>
		/// Cleared to null by StopDurationTimer and by DurationRoutine itself when it finishes.
		/// </summary>
		private global::UnityEngine.Coroutine durationCoroutine;
		/// <summary>
		/// Holds the listeners for every event below; RaiseEvent and the internal dispatches fire
		/// them by token.
		/// </summary>
		protected global::Utils.EventDispatcher Events = new global::Utils.EventDispatcher();
		/// <summary>
		/// Set only by SetEffect; it makes Activate call SpawnEffect.
		/// </summary>
		private bool hasEffect = false;
		private bool showProperties = false;
		/// <summary>
		/// One instance is reused for every tick: it is filled before each dispatch and reset right
		/// after, so listeners should copy what they need instead of keeping the object.
		/// </summary>
		private global::Rebellion.Abilities.UnitEventArgs tickArgs = new global::Rebellion.Abilities.UnitEventArgs();
		private bool attachToDeathUnit = false;
		/// <summary>
		/// When true, the constructor subscribes OnSourceDisposing to the source's Disposing event,
		/// and Remove unsubscribes it.
		/// </summary>
		private bool roraEnabled;
		/// <summary>
		/// Each event accessor adds or removes its handler in Events under one ModifierTokens key
		/// instead of a delegate field. Raising it means dispatching that key, either internally or
		/// through RaiseEvent.
		/// </summary>
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> DamageTaken
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenAlpha, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenAlpha, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> DamageDealt
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenBravo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenBravo, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Killed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenCharlie, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenCharlie, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Revived
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenDelta, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenDelta, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> CriticalHit
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenEcho, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenEcho, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Dodged
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenFoxtrot, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenFoxtrot, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Healed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenGolf, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenGolf, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> ShieldBroken
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenHotel, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenHotel, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.ColliderEventArgs> StackChanged
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenIndia, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenIndia, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Refreshed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenKilo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenKilo, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.AttackEventArgs> Frozen
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenJuliet, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenJuliet, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.AttackEventArgs> Slowed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerSierra, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerSierra, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.AttackEventArgs> Stunned
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerTango, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerTango, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.AttackEventArgs> Poisoned
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerUniform, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerUniform, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.DamageEventArgs> Burned
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenLima, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenLima, value);
		}
		/// <summary>
		/// Activate dispatches TokenZulu, the key used by Started, not this event's TokenMike.
		/// Handlers here run only when TokenMike is dispatched, for example through RaiseEvent.
		/// </summary>
		public event global::System.EventHandler Activated
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenMike, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenMike, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Charged
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenNovember, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenNovember, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Moved
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerJuliet, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerJuliet, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Attacking
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenOscar, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenOscar, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Spawned
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenPapa, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenPapa, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.ItemEventArgs> Collected
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenQuebec, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenQuebec, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Fired
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenRomeo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenRomeo, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Reloaded
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenSierra, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenSierra, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Targeted
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenTango, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenTango, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Untargeted
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerEcho, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerEcho, value);
		}
		public event global::System.EventHandler Interacted
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenUniform, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenUniform, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Exploded
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenVictor, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenVictor, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Dispelled
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenWhiskey, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenWhiskey, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Stealthed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenXray, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenXray, value);
		}
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Unstealthed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenYankee, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenYankee, value);
		}
		/// <summary>
		/// Dispatched by Activate with EventArgs.Empty as the argument.
		/// </summary>
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Started
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.TokenZulu, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.TokenZulu, value);
		}
		/// <summary>
		/// Dispatched by ThinkRoutine once at start and then after every ThinkInterval, with the
		/// shared tickArgs.
		/// </summary>
		public event global::System.EventHandler<global::Rebellion.Abilities.UnitEventArgs> Ticked
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerAlpha, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerAlpha, value);
		}
		/// <summary>
		/// Dispatched by Remove unless it is called with silent set to true.
		/// </summary>
		public event global::System.EventHandler Removed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerBravo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerBravo, value);
		}
		/// <summary>
		/// Dispatched by DurationRoutine when the scaled duration runs out, just before the
		/// modifier is handed to UnitModifierCmp.
		/// </summary>
		public event global::System.EventHandler Expired
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerCharlie, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerCharlie, value);
		}
		public event global::System.EventHandler Reset
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerHotel, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerHotel, value);
		}
		public event global::System.EventHandler Enabled
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerIndia, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerIndia, value);
		}
		public event global::System.EventHandler Disabled
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerDelta, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerDelta, value);
		}
		public event global::System.EventHandler Upgraded
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerFoxtrot, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerFoxtrot, value);
		}
		public event global::System.EventHandler Downgraded
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerGolf, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerGolf, value);
		}
		public event global::System.EventHandler Equipped
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerLima, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerLima, value);
		}
		public event global::System.EventHandler Unequipped
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerMike, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerMike, value);
		}
		public event global::System.EventHandler Bought
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerNovember, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerNovember, value);
		}
		public event global::System.EventHandler Sold
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerOscar, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerOscar, value);
		}
		public event global::System.EventHandler Opened
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerKilo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerKilo, value);
		}
		public event global::System.EventHandler Closed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerPapa, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerPapa, value);
		}
		public event global::System.EventHandler Picked
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerQuebec, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerQuebec, value);
		}
		public event global::System.EventHandler Dropped
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerRomeo, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerRomeo, value);
		}
		public event global::System.EventHandler Gained
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerVictor, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerVictor, value);
		}
		public event global::System.EventHandler Lost
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerWhiskey, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerWhiskey, value);
		}
		public event global::System.EventHandler Consumed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerXray, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerXray, value);
		}
		public event global::System.EventHandler Absorbed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerYankee, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerYankee, value);
		}
		public event global::System.EventHandler Splashed
		{
			add => Events.AddListener(global::Rebellion.Abilities.ModifierTokens.MarkerZulu, value);
			remove => Events.RemoveListener(global::Rebellion.Abilities.ModifierTokens.MarkerZulu, value);
		}
		public global::Rebellion.Unit2 Caster => CasterUnit;
		public global::Rebellion.Abilities.ModifierTarget TargetType => Target;
		public string AbilityKey => Key;
		/// <summary>
		/// Setting this after Activate changes the limit of a running timer, because
		/// DurationRoutine reads it every frame. Raising it above zero after Activate does not
		/// start a timer.
		/// </summary>
		public float DurationSeconds
		{
			get => Duration;
			set => Duration = value;
		}
		public float DurationMultiplier
		{
			get => durationMultiplier;
			set => durationMultiplier = value;
		}
		/// <summary>
		/// Writing this during a running timer moves its progress; DurationRoutine resets it only
		/// when the routine starts.
		/// </summary>
		public float ElapsedTime
		{
			get => Elapsed;
			set => Elapsed = value;
		}
		public bool IsHidden
		{
			get => isHidden;
			protected set => isHidden = value;
		}
		public string TextureName
		{
			get => textureName;
			protected set => textureName = value;
		}
		public global::Rebellion.Abilities.AbilityAttribute CurrentAttributes => Attributes;
		public bool ShowProperties => showProperties;
		/// <summary>
		/// Set only from the AttachToDeathUnit data key; nothing else in this class reads it.
		/// </summary>
		public bool AttachToDeathUnit
		{
			get => attachToDeathUnit;
			private set => attachToDeathUnit = value;
		}
		public bool RoraEnabled => roraEnabled;
		/// <summary>
		/// Chooses the class from the data. An "Aura" child wins over "OrdinalType", and a block
		/// with neither gets a plain Ability2. Because data is indexed here before any check, a
		/// null data throws at this point even though the constructor accepts null.
		/// </summary>
		public static global::Rebellion.Abilities.Ability2 Create(global::Rebellion.Unit2 caster, global::Rebellion.Unit2 affectedUnit, string key, global::Rebellion.Abilities.Ability3 source, global::KVLib.KeyValue data)
		{
			if (data["Aura"] != null)
			{
				return new global::Rebellion.Abilities.AuraModifier(caster, affectedUnit, key, source, data);
			}
			if (data["OrdinalType"] != null)
			{
				return new global::Rebellion.Abilities.PopEventModifier(caster, affectedUnit, key, source, data);
			}
			return new global::Rebellion.Abilities.Ability2(caster, affectedUnit, key, source, data);
		}
		/// <summary>
		/// Sets only the caster, the affected unit and the key. There is no source, and Properties
		/// and States stay null until SetProperty or SetState fills them.
		/// </summary>
		public Ability2(global::Rebellion.Unit2 caster, global::Rebellion.Unit2 affectedUnit, string key)
		{
			CasterUnit = caster;
			AffectedUnit = affectedUnit;
			Key = key;
		}
		/// <summary>
		/// The source is stored before the loop because the RORA case subscribes to it. A null data
		/// leaves every field at its default.
		/// </summary>
		public Ability2(global::Rebellion.Unit2 caster, global::Rebellion.Unit2 affectedUnit, string key, global::Rebellion.Abilities.Ability3 source, global::KVLib.KeyValue data)
		{
			ModifierSource = source;
			Key = key;
			CasterUnit = caster;
			AffectedUnit = affectedUnit;
			if (data != null)
			{
				foreach (global::KVLib.KeyValue child in data.Children)
				{
					// Each matched case ends in continue, which skips the "On" check below. Only
					// keys outside this switch can become trigger handlers, and any other key is
					// ignored.
					switch (child.Key)
					{
						case "Attributes":
							Attributes = global::Rebellion.Abilities.TargetResolver.ParseModifierAttributes(child.Value);
							continue;
						case "Target":
							Target = global::Rebellion.Abilities.TargetResolver.ParseModifierTarget(child.Value);
							continue;
						case "Passive":
							Passive = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							continue;
						case "Hidden":
							isHidden = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							continue;
						case "TextureName":
							textureName = child.Value;
							continue;
						case "Permanent":
							Permanent = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							continue;
						// With no source, the raw float is taken. With a source, the field is
						// passed by ref so the source can resolve the value and write it in.
						case "Duration":
							if (source == null)
							{
								Duration = child.GetFloat();
							}
							else
							{
								source.TryGetFloat(child, ref Duration);
							}
							continue;
						// Resolved the same way as Duration. The value only matters when it is
						// above zero, at Activate.
						case "ThinkInterval":
							if (source == null)
							{
								ThinkInterval = child.GetFloat();
							}
							else
							{
								source.TryGetFloat(child, ref ThinkInterval);
							}
							continue;
						// Integer counterpart of the Duration case. The result is the starting
						// count that ReduceStack counts down.
						case "Stack":
							if (source == null)
							{
								Stack = child.GetInt();
							}
							else
							{
								source.TryGetInt(child, ref Stack);
							}
							continue;
						case "Properties":
							ParseProperties(child);
							continue;
						case "ShowProperties":
							showProperties = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							continue;
						case "States":
							ParseStates(child);
							continue;
						// The attach type comes from the sibling "EffectAttachType" child through
						// the data indexer, so the order of these two keys in the block does not
						// matter.
						case "EffectName":
							SetEffect(child, data["EffectAttachType"]);
							continue;
						// When enabled, the modifier follows the lifetime of its source by
						// listening to ModifierSource.Disposing, which needs a non-null source.
						case "RORA":
							roraEnabled = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							if (roraEnabled)
							{
								global::UnityEngine.Debug.Log("add rora");
								ModifierSource.Disposing += new global::System.EventHandler(OnSourceDisposing);
							}
							continue;
						case "AttachToDeathUnit":
							AttachToDeathUnit = global::Rebellion.Abilities.TargetResolver.ParseBool(child.Value);
							continue;
					}
					// The handler gets this modifier and the whole child block. It is stored under
					// the full key, so a later key of the same name replaces the earlier entry.
					if (child.Key.StartsWith("On"))
					{
						global::Rebellion.Abilities.EventAbility handler = new global::Rebellion.Abilities.EventAbility(this, child.Key, child);
						TriggerHandlers[child.Key] = handler;
					}
				}
			}
		}
		/// <summary>
		/// Runs when the source raises Disposing. It hands this modifier to the affected unit's
		/// UnitModifierCmp for removal.
		/// </summary>
		private void OnSourceDisposing(object sender, global::System.EventArgs e)
		{
			global::UnityEngine.Debug.Log("rora");
			AffectedUnit.GetSceneComponent<UnitModifierCmp>().RemoveModifier(this);
		}
		/// <summary>
		/// Stores the prefab name and attach mode. The effect itself is spawned later by Activate,
		/// through SpawnEffect.
		/// </summary>
		protected void SetEffect(global::KVLib.KeyValue effectName, global::KVLib.KeyValue attachType)
		{
			EffectName = effectName.Value;
			EffectAttachType = global::Rebellion.Abilities.TargetResolver.ParseAttachMode(attachType.Value);
			hasEffect = true;
		}
		/// <summary>
		/// Loads the prefab and spawns a pooled copy at the controller's position with the prefab's
		/// own rotation. For Attach mode it also parents the copy, through ModelCmp when present or
		/// to the controller's transform otherwise. It then plays the effect for Duration and
		/// tracks it so Remove can stop it.
		/// </summary>
		protected virtual void SpawnEffect()
		{
			global::UnityEngine.GameObject prefab = global::Rebellion.AssetBundles.AssetBundleManager.LoadAsset<global::UnityEngine.GameObject>(EffectName);
			// A recycle bin is registered for a prefab only the first time; later spawns reuse the
			// existing bin.
			if (global::TrashMan.recycleBinForGameObject(prefab) == null)
			{
				global::TrashMan.manageRecycleBin(new global::TrashManRecycleBin(prefab, EffectName));
			}
			global::UnityEngine.GameObject effectObject = null;
			global::Rebellion.UnitController controller = AffectedUnit.GetController();
			if (EffectAttachType == global::Rebellion.AttachMode.AttachOrigin)
			{
				effectObject = global::TrashMan.spawn(prefab, controller.transform.position, prefab.transform.rotation);
			}
			else if (EffectAttachType == global::Rebellion.AttachMode.Attach)
			{
				effectObject = global::TrashMan.spawn(prefab, controller.transform.position, prefab.transform.rotation);
				global::Rebellion.ModelCmp model = controller.GetComponent<global::Rebellion.ModelCmp>();
				// Unity's object truth test, which is also false for a destroyed component.
				if (model)
				{
					model.AttachEffect(effectObject);
				}
				else
				{
					effectObject.transform.SetParent(controller.transform);
				}
			}
			global::Rebellion.BaseEffect effect = effectObject.GetComponent<global::Rebellion.BaseEffect>();
			if (effect == null)
			{
				UnityEngine.Debug.LogError("null:" + EffectName);
			}
			// Playback is left to this class: autoplay and autostop are turned off before the
			// effect is stopped or played below.
			effect.Recycled = true;
			effect.AutoPlay = false;
			effect.AutoStop = false;
			effect.DestroyOnComplete = true;
			if (EffectAttachType == global::Rebellion.AttachMode.Attach)
			{
				effect.SetAttachedUnit(controller.Data);
			}
			// When the controller's Data reports IsActive, the effect is stopped straight away and
			// is not added to SpawnedEffects, so Remove has nothing to stop for it.
			if (controller.Data.IsActive)
			{
				effect.Stop();
				return;
			}
			// Plays for the raw Duration, not Duration times durationMultiplier. With the default
			// of -1, -1 is passed.
			effect.Play(true, Duration);
			TrackEffect(effect);
		}
		/// <summary>
		/// Splits each key of the form prefix, stat, operation. For
		/// "MODIFIER_PROPERTY_MAX_HEALTH_BONUS_PERCENT", the segment before PERCENT contains BONUS,
		/// so the operation is "BONUS_PERCENT" and the stat is "MAX_HEALTH". For
		/// "MODIFIER_PROPERTY_DAMAGE_CONST", the segment is "DAMAGE_", so the operation is "CONST"
		/// and the stat is "DAMAGE".
		/// </summary>
		protected void ParseProperties(global::KVLib.KeyValue properties)
		{
			Properties = new global::System.Collections.Generic.Dictionary<global::Rebellion.StatType, global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType>>();
			int prefixLength = "MODIFIER_PROPERTY_".Length;
			foreach (global::KVLib.KeyValue child in properties.Children)
			{
				// The last underscore separates a one-word operation; the underscore before it is
				// needed for the two-word "BONUS_PERCENT".
				int lastUnderscore = child.Key.LastIndexOf('_');
				if (lastUnderscore == -1)
				{
					UnityEngine.Debug.LogErrorFormat("Invalid property: {0} in {1}:{2}", child.Key, ModifierSource.AbilityName, Key);
				}
				int previousUnderscore = child.Key.LastIndexOf('_', lastUnderscore - 1);
				if (previousUnderscore == -1)
				{
					UnityEngine.Debug.LogErrorFormat("Invalid property: {0} in {1}:{2}", child.Key, ModifierSource.AbilityName, Key);
				}
				string operationName = string.Empty;
				int statEnd = 0;
				// The search covers the text from after the earlier underscore through the last
				// underscore. For "..._DAMAGE_BONUS" that text is "DAMAGE_", so BONUS alone is
				// taken as the operation.
				if (child.Key.IndexOf("BONUS", previousUnderscore + 1, lastUnderscore - previousUnderscore, StringComparison.Ordinal) != -1)
				{
					operationName = child.Key.Substring(previousUnderscore + 1);
					statEnd = previousUnderscore;
				}
				else
				{
					operationName = child.Key.Substring(lastUnderscore + 1);
					statEnd = lastUnderscore;
				}
				// An operation name not found in operationsByName is logged together with the
				// ability name and the modifier key.
				if (!operationsByName.TryGetValue(operationName, out var operation))
				{
					operationName = child.Key.Substring(statEnd + 1);
					if (!operationsByName.TryGetValue(operationName, out operation))
					{
						UnityEngine.Debug.LogErrorFormat("Invalid property: {0} in {1}:{2}", child.Key, ModifierSource.AbilityName, Key);
					}
				}
				// The stat name is the text between the end of the prefix and the underscore at
				// statEnd. Only the prefix's length is skipped; its text is never compared.
				string statName = child.Key.Substring(prefixLength, statEnd - prefixLength);
				// A stat name missing from statsByName is logged together with the extracted text,
				// which helps spot a wrong split.
				if (!statsByName.TryGetValue(statName, out var stat))
				{
					UnityEngine.Debug.LogErrorFormat("Invalid property: {0} in {1}:{2},typeStr:{3}", child.Key, ModifierSource.AbilityName, Key, statName);
				}
				// The value is kept as text: taken raw without a source, or resolved through the
				// source's TryGetString.
				string text = string.Empty;
				if (ModifierSource == null)
				{
					text = child.GetString();
				}
				else
				{
					ModifierSource.TryGetString(child, ref text);
				}
				// Keyed by stat, so two keys for one stat, such as DAMAGE_CONST and DAMAGE_BONUS,
				// keep only the one read last.
				Properties[stat] = new global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType> { Value = stat, Source = operation, Text = text };
			}
		}
		/// <summary>
		/// Strips the fixed prefix by length, so "MODIFIER_STATE_STUN" looks up "STUN".
		/// </summary>
		protected void ParseStates(global::KVLib.KeyValue states)
		{
			States = new global::System.Collections.Generic.Dictionary<global::Rebellion.UnitState2, global::Rebellion.Abilities.ImmunityEntry>();
			int prefixLength = "MODIFIER_STATE_".Length;
			foreach (global::KVLib.KeyValue child in states.Children)
			{
				string stateName = child.Key.Substring(prefixLength);
				if (!statesByName.TryGetValue(stateName, out var state))
				{
					UnityEngine.Debug.LogError("Invalid state:" + child.Key + "," + stateName);
				}
				// Only the text "true", in any letter case, enables the state; "1", "yes" or an
				// empty value give false.
				bool enabled = string.Equals(child.Value, "true", StringComparison.OrdinalIgnoreCase);
				// Keyed by state, so a repeated state keeps its last value.
				States[state] = new global::Rebellion.Abilities.ImmunityEntry { State = state, Enabled = enabled };
			}
		}
		/// <summary>
		/// Creates the table on first use, so it also works after the three-argument constructor.
		/// It overwrites any entry already held for the stat.
		/// </summary>
		public void SetProperty(global::Rebellion.StatType stat, global::Rebellion.Abilities.AbilityOperation operation, string value)
		{
			if (Properties == null)
			{
				Properties = new global::System.Collections.Generic.Dictionary<global::Rebellion.StatType, global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType>>();
			}
			Properties[stat] = new global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType> { Value = stat, Source = operation, Text = value };
		}
		/// <summary>
		/// Lazy counterpart of ParseStates for a single state; it overwrites any existing entry.
		/// </summary>
		public void SetState(global::Rebellion.UnitState2 state, bool enabled)
		{
			if (States == null)
			{
				States = new global::System.Collections.Generic.Dictionary<global::Rebellion.UnitState2, global::Rebellion.Abilities.ImmunityEntry>();
			}
			States[state] = new global::Rebellion.Abilities.ImmunityEntry { State = state, Enabled = enabled };
		}
		/// <summary>
		/// Equals uses this on the other modifier to compare hosts.
		/// </summary>
		public global::Rebellion.Abilities.Ability3 GetModifierHost()
		{
			return ModifierSource;
		}
		public global::Rebellion.Unit2 GetCaster()
		{
			return CasterUnit;
		}
		public global::Rebellion.Unit2 GetAffectedUnit()
		{
			return AffectedUnit;
		}
		/// <summary>
		/// Order of start-up: the timer starts only for a positive Duration, then the think loop,
		/// then the start token is dispatched, then the effect spawns and the icon attaches. Start
		/// listeners therefore run before the effect or icon exist.
		/// </summary>
		public virtual void Activate()
		{
			if (Duration > 0f)
			{
				StartDurationTimer();
			}
			// Unity refuses to start a coroutine on an inactive GameObject, so the think loop is
			// skipped while the controller is inactive in the hierarchy.
			if (ThinkInterval > 0f && AffectedUnit.GetController().gameObject.activeInHierarchy)
			{
				thinkCoroutine = AffectedUnit.GetController().StartCoroutine(ThinkRoutine());
			}
			Events.Dispatch(global::Rebellion.Abilities.ModifierTokens.TokenZulu, this, global::System.EventArgs.Empty);
			if (hasEffect)
			{
				SpawnEffect();
			}
			if (!isHidden && !string.IsNullOrEmpty(textureName))
			{
				AttachStatusIcon();
			}
		}
		/// <summary>
		/// Any effect added here is stopped and forgotten when Remove runs. The list is created on
		/// first use.
		/// </summary>
		public void TrackEffect(global::Rebellion.BaseEffect effect)
		{
			if (SpawnedEffects == null)
			{
				SpawnedEffects = new global::System.Collections.Generic.List<global::Rebellion.BaseEffect>();
			}
			SpawnedEffects.Add(effect);
		}
		/// <summary>
		/// Loads the prefab under "buff_icon/" plus the texture name and gives a new instance to
		/// the unit's ModelSpineCmp. Nothing happens when the unit has no such component.
		/// </summary>
		private void AttachStatusIcon()
		{
			global::Rebellion.ModelSpineCmp modelSpineCmp = AffectedUnit.GetSceneComponent<global::Rebellion.ModelSpineCmp>();
			if (modelSpineCmp)
			{
				global::UnityEngine.GameObject original = global::Rebellion.AssetBundles.AssetBundleManager.LoadAsset<global::UnityEngine.GameObject>("buff_icon/" + textureName);
				modelSpineCmp.AttachStatusIcon(global::UnityEngine.Object.Instantiate(original));
			}
		}
		/// <summary>
		/// Calls RemoveStatsIcon with no argument, so this modifier's icon is not named in the
		/// call.
		/// </summary>
		private void RemoveStatusIcon()
		{
			global::Rebellion.ModelSpineCmp modelSpineCmp = AffectedUnit.GetSceneComponent<global::Rebellion.ModelSpineCmp>();
			if (modelSpineCmp)
			{
				modelSpineCmp.RemoveStatsIcon();
			}
		}
		/// <summary>
		/// Listeners of Removed are dispatched before Properties, States and handlers are cleared,
		/// so they still see the modifier's data. A silent remove skips only that dispatch; the
		/// rest of the teardown always runs.
		/// </summary>
		public virtual void Remove(bool silent = false)
		{
			if (roraEnabled)
			{
				ModifierSource.Disposing -= OnSourceDisposing;
			}
			if (SpawnedEffects != null)
			{
				foreach (global::Rebellion.BaseEffect effect in SpawnedEffects)
				{
					effect.Stop();
				}
				SpawnedEffects.Clear();
			}
			if (!silent)
			{
				Events.Dispatch(global::Rebellion.Abilities.ModifierTokens.MarkerBravo, this, global::System.EventArgs.Empty);
			}
			StopDurationTimer();
			if (thinkCoroutine != null)
			{
				AffectedUnit.GetController().StopCoroutine(thinkCoroutine);
				thinkCoroutine = null;
			}
			if (!isHidden && !string.IsNullOrEmpty(textureName))
			{
				RemoveStatusIcon();
			}
			if (Properties != null)
			{
				Properties.Clear();
			}
			// Keys are copied into a list first, because assigning through the indexer while
			// enumerating the dictionary's own keys can throw. Each entry is read, changed and
			// stored back, so GetStates still lists every state, now with Enabled false.
			if (States != null && States.Count > 0)
			{
				foreach (global::Rebellion.UnitState2 state in new global::System.Collections.Generic.List<global::Rebellion.UnitState2>(States.Keys))
				{
					global::Rebellion.Abilities.ImmunityEntry entry = States[state];
					entry.Enabled = false;
					States[state] = entry;
				}
			}
			// Attributes drop to None, and every trigger handler is disposed before the map is
			// emptied.
			Attributes = global::Rebellion.Abilities.AbilityAttribute.None;
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::Rebellion.Abilities.EventAbility> handler in TriggerHandlers)
			{
				handler.Value.Dispose();
			}
			TriggerHandlers.Clear();
		}
		/// <summary>
		/// Runs DurationRoutine on the affected unit's controller. Calling this directly skips
		/// Activate's check that Duration is above zero.
		/// </summary>
		public void StartDurationTimer()
		{
			durationCoroutine = AffectedUnit.GetController().StartCoroutine(DurationRoutine());
		}
		/// <summary>
		/// Does nothing when no timer reference is stored. After stopping the timer it clears the
		/// reference.
		/// </summary>
		public void StopDurationTimer()
		{
			if (durationCoroutine != null)
			{
				AffectedUnit.GetController().StopCoroutine(durationCoroutine);
				durationCoroutine = null;
			}
		}
		/// <summary>
		/// Example: with Duration 2 and multiplier 1 at a steady 60 frames per second, Elapsed
		/// grows by about 0.0167 per frame and the loop ends after about 120 frames.
		/// </summary>
		private global::System.Collections.IEnumerator DurationRoutine()
		{
			Elapsed = 0f;
			while (Elapsed < Duration * durationMultiplier)
			{
				Elapsed += global::UnityEngine.Time.deltaTime;
				yield return null;
			}
			// Cleared before the expiry dispatch and the removal. If removal reaches
			// StopDurationTimer, it finds null and does not try to stop the coroutine that is
			// running this code.
			durationCoroutine = null;
			Events.Dispatch(global::Rebellion.Abilities.ModifierTokens.MarkerCharlie, this, global::System.EventArgs.Empty);
			AffectedUnit.GetSceneComponent<UnitModifierCmp>().RemoveModifier(this);
		}
		/// <summary>
		/// Dispatches the first tick at once, then waits ThinkInterval seconds of scaled time
		/// between ticks. It loops until Remove stops it or Unity halts the controller's
		/// coroutines, as happens when that GameObject is deactivated.
		/// </summary>
		protected virtual global::System.Collections.IEnumerator ThinkRoutine()
		{
			while (true)
			{
				// tickArgs is filled with the affected unit for this dispatch only and reset once
				// all listeners have run.
				Events.Dispatch(global::Rebellion.Abilities.ModifierTokens.MarkerAlpha, this, tickArgs.Initialize(AffectedUnit));
				tickArgs.Reset();
				yield return new global::UnityEngine.WaitForSeconds(ThinkInterval);
			}
		}
		/// <summary>
		/// Reads through the indexer, so a missing stat throws KeyNotFoundException and a null
		/// table throws too; HasProperty guards both cases.
		/// </summary>
		public global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType> GetProperty(global::Rebellion.StatType stat)
		{
			return Properties[stat];
		}
		/// <summary>
		/// False both when no properties were ever set and when the stat is absent.
		/// </summary>
		public bool HasProperty(global::Rebellion.StatType stat)
		{
			if (Properties == null)
			{
				return false;
			}
			return Properties.ContainsKey(stat);
		}
		/// <summary>
		/// Only a stat already in the table is updated; an unknown stat is ignored. The entry is
		/// copied out, given the new text and stored back under the same key.
		/// </summary>
		public void SetPropertyFloat(global::Rebellion.StatType stat, float amount)
		{
			if (Properties.TryGetValue(stat, out var value))
			{
				value.Text = amount.ToString();
				Properties[stat] = value;
			}
		}
		/// <summary>
		/// Same write-back as SetPropertyFloat, using the integer's text.
		/// </summary>
		public void SetPropertyInt(global::Rebellion.StatType stat, int amount)
		{
			if (Properties.TryGetValue(stat, out var value))
			{
				value.Text = amount.ToString();
				Properties[stat] = value;
			}
		}
		/// <summary>
		/// Returns the live table, not a copy, and null when no properties were set, so callers'
		/// edits change this modifier.
		/// </summary>
		public global::System.Collections.Generic.Dictionary<global::Rebellion.StatType, global::Rebellion.Abilities.ParsedValue<global::Rebellion.StatType>> GetProperties()
		{
			return Properties;
		}
		public global::System.Collections.Generic.Dictionary<global::Rebellion.UnitState2, global::Rebellion.Abilities.ImmunityEntry> GetStates()
		{
			return States;
		}
		/// <summary>
		/// Example: a Stack of 3 reaches 0 after three calls with 1, and the modifier is removed. A
		/// Stack of 2 reduced by 3 lands on -1, skips zero, and is not removed.
		/// </summary>
		public void ReduceStack(int count = 1)
		{
			Stack -= count;
			if (Stack == 0)
			{
				AffectedUnit.GetSceneComponent<UnitModifierCmp>().RemoveModifier(this);
			}
		}
		/// <summary>
		/// Lets other code fire any token on this modifier's dispatcher, with this modifier as the
		/// sender.
		/// </summary>
		public void RaiseEvent(global::Utils.EventKey key, global::System.EventArgs args)
		{
			Events.Dispatch(key, this, args);
		}
		public void RaiseEvent(global::Utils.EventKey key)
		{
			Events.Dispatch(key, this, global::System.EventArgs.Empty);
		}
		/// <summary>
		/// Removes the listeners that Events holds for the given target.
		/// </summary>
		public void SetEventOwner(object target)
		{
			Events.RemoveListenersForTarget(target);
		}
		/// <summary>
		/// True for the same instance, or when both hosts are null or equal, the casters are equal,
		/// and the keys match ordinally. Two instances from one host with the same caster and key
		/// therefore count as equal even when their affected units, durations or properties differ.
		/// </summary>
		public bool Equals(global::Rebellion.Abilities.Ability2 other)
		{
			if (other == null)
			{
				return false;
			}
			if (this == other)
			{
				return true;
			}
			bool sameHost = (ModifierSource == null && other.GetModifierHost() == null) || (ModifierSource != null && ModifierSource.Equals(other.GetModifierHost()));
			global::Rebellion.Unit2 otherCaster = other.GetCaster();
			bool sameCaster = CasterUnit.Equals(otherCaster);
			bool sameKey = string.Equals(Key, other.AbilityKey, StringComparison.Ordinal);
			// The single & makes sameHost & sameCaster group first, so the result is true only
			// when all three are true.
			return sameHost & sameCaster && sameKey;
		}
		/// <summary>
		/// Builds the three lookup tables once, before the class is first used. Dictionary.Add
		/// throws on a repeated key, so adding a name already in a table makes the type initializer
		/// fail.
		/// </summary>
		static Ability2()
		{
			global::System.Collections.Generic.Dictionary<string, global::Rebellion.Abilities.AbilityOperation> operations = new global::System.Collections.Generic.Dictionary<string, global::Rebellion.Abilities.AbilityOperation>();
			operations.Add("CONST", global::Rebellion.Abilities.AbilityOperation.Constant);
			operations.Add("BONUS", global::Rebellion.Abilities.AbilityOperation.Bonus);
			operations.Add("PERCENT", global::Rebellion.Abilities.AbilityOperation.Percent);
			// The only operation name that contains an underscore; ParseProperties' BONUS check
			// exists so that this suffix can be split off whole.
			operations.Add("BONUS_PERCENT", global::Rebellion.Abilities.AbilityOperation.BonusPercent);
			operationsByName = operations;
			// Stat names may contain underscores, as in "HAZARD_BUFF_DAMAGE_MULTIPLIER".
			// ParseProperties takes everything between the prefix and the operation suffix, so
			// these keys must match that text exactly.
			global::System.Collections.Generic.Dictionary<string, global::Rebellion.StatType> stats = new global::System.Collections.Generic.Dictionary<string, global::Rebellion.StatType>();
			stats.Add("DAMAGE", global::Rebellion.StatType.Damage);
			stats.Add("CRIT_CHANCE", global::Rebellion.StatType.CritChance);
			stats.Add("CRIT_MULTIPLIER", global::Rebellion.StatType.CritMultiplier);
			stats.Add("MAX_HEALTH", global::Rebellion.StatType.MaxHealth);
			stats.Add("MOVEMENT_SPEED", global::Rebellion.StatType.MovementSpeed);
			stats.Add("MAX_ARMOR", global::Rebellion.StatType.MaxArmor);
			stats.Add("DAMAGE_ALLEVIATION", global::Rebellion.StatType.DamageAlleviation);
			stats.Add("DISCOUNT_RATE", global::Rebellion.StatType.Discount);
			stats.Add("SOUL_RATE", global::Rebellion.StatType.SoulRate);
			stats.Add("GOLD", global::Rebellion.StatType.Gold);
			stats.Add("AIM_ACCURACY", global::Rebellion.StatType.AimAccuracy);
			stats.Add("RESPAWN_TIME", global::Rebellion.StatType.RespawnTime);
			stats.Add("HAZARD_BUFF_DAMAGE_MULTIPLIER", global::Rebellion.StatType.HazardBuffDamageMultiplier);
			stats.Add("HEALTH_FLASK", global::Rebellion.StatType.HealthFlaskBonus);
			stats.Add("BODYSIZE", global::Rebellion.StatType.BodySize);
			stats.Add("FIRE_DAMAGE_MULTIPLIER", global::Rebellion.StatType.FireDamageMultiplier);
			stats.Add("BULLET_SPEED_MULTIPLIER", global::Rebellion.StatType.BulletSpeedMultiplier);
			stats.Add("FIRE_CHANCE", global::Rebellion.StatType.FireChance);
			stats.Add("POISON_CHANCE", global::Rebellion.StatType.PoisonChance);
			stats.Add("POISON_MULTIPLIER", global::Rebellion.StatType.PoisonMultiplier);
			stats.Add("ICE_CHANCE", global::Rebellion.StatType.IceChance);
			stats.Add("ICE_MULTIPLIER", global::Rebellion.StatType.IceMultiplier);
			stats.Add("ICE_DURATION", global::Rebellion.StatType.IceDuration);
			stats.Add("ICE_FIRST_FREEZE", global::Rebellion.StatType.IceFirstFreeze);
			stats.Add("ICE_BREAK_FREEZE", global::Rebellion.StatType.IceBreakFreeze);
			stats.Add("ICE_OUT_FREEZE_BOMB", global::Rebellion.StatType.IceOutFreezeBomb);
			stats.Add("ICE_BOMB_MULTIPLIER", global::Rebellion.StatType.IceBombMultiplier);
			stats.Add("SLOW_CHANCE", global::Rebellion.StatType.SlowChance);
			stats.Add("SLOW_MULTIPLIER", global::Rebellion.StatType.SlowMultiplier);
			stats.Add("SLOW_DURATION", global::Rebellion.StatType.SlowDuration);
			stats.Add("FIRE_RADIUS", global::Rebellion.StatType.FireRadius);
			stats.Add("FIRE_INFECT", global::Rebellion.StatType.FireInfect);
			stats.Add("ABILITY_CRIT_CHANCE", global::Rebellion.StatType.AbilityCritChance);
			stats.Add("DAMAGE_REDUCE", global::Rebellion.StatType.DamageReduce);
			stats.Add("ORNAMENT_SLOT_COUNT", global::Rebellion.StatType.OrnamentSlotCount);
			stats.Add("SHOT_RANGE", global::Rebellion.StatType.ShotRange);
			stats.Add("MAX_TEMP_ARMOR", global::Rebellion.StatType.MaxTempArmor);
			stats.Add("SEARCH_RANGE", global::Rebellion.StatType.SearchRange);
			stats.Add("ATTACK_SPEED", global::Rebellion.StatType.AttackSpeed);
			stats.Add("STUN_CHANCE", global::Rebellion.StatType.StunChance);
			stats.Add("STUN_DURATION", global::Rebellion.StatType.StunDuration);
			stats.Add("HEADSHOT_CHANCE", global::Rebellion.StatType.HeadShotChance);
			stats.Add("BODYAURA_DAMAGE", global::Rebellion.StatType.BodyAuraDamage);
			stats.Add("SUMMON_DAMAGE", global::Rebellion.StatType.SummonDamage);
			stats.Add("MIN_TAKE_DAMAGE", global::Rebellion.StatType.MinTakeDamage);
			stats.Add("MAX_TAKE_DAMAGE", global::Rebellion.StatType.MaxTakeDamage);
			statsByName = stats;
			// Keys are matched case-sensitively against the text after the state prefix.
			// "MAX_TAKE_DAMAGE" and "MIN_TAKE_DAMAGE" also appear in the stat table, which is a
			// separate dictionary.
			global::System.Collections.Generic.Dictionary<string, global::Rebellion.UnitState2> states = new global::System.Collections.Generic.Dictionary<string, global::Rebellion.UnitState2>();
			states.Add("KNOCK_OFF_BULLET", global::Rebellion.UnitState2.KnockOffBullet);
			states.Add("KNOCK_OFF_UNIT", global::Rebellion.UnitState2.KnockOffUnit);
			states.Add("CRITICAL", global::Rebellion.UnitState2.Critical);
			states.Add("NO_MOVE_INPUT", global::Rebellion.UnitState2.NoMoveInput);
			states.Add("DAMAGE_IMMUNE", global::Rebellion.UnitState2.DamageImmue);
			states.Add("CONTACT_DAMAGE", global::Rebellion.UnitState2.ContactDamage);
			states.Add("NO_UNIT_COLLISION", global::Rebellion.UnitState2.NoUnitCollision);
			states.Add("TRAP_IMMUNE", global::Rebellion.UnitState2.TrapImmune);
			states.Add("STUN", global::Rebellion.UnitState2.Stun);
			states.Add("NO_CAMERA_SHAKE", global::Rebellion.UnitState2.NoCameraShake);
			states.Add("PIERCE_ON_CRITICAL", global::Rebellion.UnitState2.PierceOnCritilcal);
			states.Add("CONTACT_EFFECT", global::Rebellion.UnitState2.ContactEffect);
			states.Add("FIRE_IMMUNE", global::Rebellion.UnitState2.FireImmune);
			states.Add("POISON_IMMUNE", global::Rebellion.UnitState2.PoisonImmune);
			states.Add("ICE_IMMUNE", global::Rebellion.UnitState2.IceImmune);
			states.Add("BEST_INIT_TREASURE_BOX", global::Rebellion.UnitState2.BestInitTreasureBox);
			states.Add("BETTER_TREASURE_BOX", global::Rebellion.UnitState2.BetterTreasureBox);
			states.Add("TWO_TREASURE_BOX", global::Rebellion.UnitState2.TwoTreasureBox);
			states.Add("NO_COST_AMMO", global::Rebellion.UnitState2.NoCostAmmo);
			states.Add("HEAL_ADD_ONE", global::Rebellion.UnitState2.HealAddOne);
			states.Add("POP_UP_BULLET", global::Rebellion.UnitState2.PopUpBullet);
			states.Add("CONTROLL_MULTIPLIER", global::Rebellion.UnitState2.ControllMultiplier);
			states.Add("POISON_DOUBLE_DURATION", global::Rebellion.UnitState2.PoisonDoubleDuration);
			states.Add("FIRE_DOUBLE_DURATION", global::Rebellion.UnitState2.FireDoubleDuration);
			states.Add("H_S_EXPLOSION", global::Rebellion.UnitState2.HSExplosion);
			states.Add("BODY_AURA_DAMAGE_DOUBLE", global::Rebellion.UnitState2.BodyAuraDamageDouble);
			states.Add("HERO_RESPAWN", global::Rebellion.UnitState2.HeroRespawn);
			states.Add("POISON_MASTER", global::Rebellion.UnitState2.PoisonMaster);
			states.Add("KONCK_BACK_IMMUNE", global::Rebellion.UnitState2.KnockBackImmune);
			states.Add("AURA_POISON_IMMUNE", global::Rebellion.UnitState2.AuraPoisonImmune);
			states.Add("AURA_FIRE_IMMUNE", global::Rebellion.UnitState2.AuraFireImmune);
			states.Add("LAST_COIN", global::Rebellion.UnitState2.LastCoin);
			states.Add("REDUCE_ENEMY_BULLET_SPEED", global::Rebellion.UnitState2.ReduceEnemyBulletSpeed);
			states.Add("HAS_STEALTH", global::Rebellion.UnitState2.HasStealth);
			states.Add("MAX_TAKE_DAMAGE", global::Rebellion.UnitState2.MaxTakeDamage);
			states.Add("MIN_TAKE_DAMAGE", global::Rebellion.UnitState2.MinTakeDamage);
			statesByName = states;
		}
	}
}
