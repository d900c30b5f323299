/*
 * Holds a named set of stat modifiers that an item applies, parsed from a KeyValue block whose
 * keys combine a property name with an operation suffix. The constructor reads the "Properties"
 * and "Duration" children; LoadProperties splits each key through the two static lookups into a
 * ModifierProperty and an AbilityOperation and keeps the raw text value. Activate starts a timer
 * only when a positive duration was set. The timer runs as a coroutine on the owning unit's
 * MonoBehaviour and, once it expires, removes this ability from its item. Release stops any
 * running timer before dropping the item reference. ModifierTokens is a separate holder of static
 * event keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KVLib;
using Rebellion.Item;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Modifier
    ///     - Property
    ///         - Bullet count
    ///         - Bullet angle
    ///         - Drift angle
    ///         - Max ammo
    ///         - Laser width
    ///         - Attack interval
    ///         - Continuous fire count
    ///         - Continuous fire interval
    ///         - Continuous fire chance
    ///         - Damage
    ///         - Search range
    /// </summary>
    public sealed class ItemAbility : IEquatable<ItemAbility>
    {
        //--- Static
        private static Dictionary<string, AbilityOperation> operationLookup = new Dictionary<string, AbilityOperation> 
        {
            { "CONST", AbilityOperation.Constant },
            { "BONUS", AbilityOperation.Bonus },
            { "PERCENT", AbilityOperation.Percent },
            { "BONUS_PERCENT", AbilityOperation.BonusPercent }
        };

        /// <summary>
        /// LoadProperties looks up the operation suffix of a key in the table above and the middle
        /// segment that follows "MODIFIER_PROPERTY_" in this one, so every key here must match that
        /// segment exactly.
        /// </summary>
        private static Dictionary<string, ModifierProperty> propertyLookup = new Dictionary<string, ModifierProperty> 
        {
            { "BULLET_COUNT",           ModifierProperty.BulletCout },
            { "BULLET_ANGLE",           ModifierProperty.BulletAngle },
            { "DRIFT_ANGLE",            ModifierProperty.DriftAngle },
            { "MAX_AMMO",               ModifierProperty.MaxAmmo },
            { "LASER_WIDTH",            ModifierProperty.LaserWidth },
            { "ATTACK_INTERVAL",        ModifierProperty.AttackInterval },
            { "CONTINUOUS_FIRE_COUNT",  ModifierProperty.ContinuousFireCount },
            { "CONTINUOUS_FIRE_INTERVAL",   ModifierProperty.ContinuousFireInterval },
            { "CONTINUOUS_FIRE_CHANCE", ModifierProperty.ContinuousFireChance },
            { "DAMAGE",                 ModifierProperty.Damage },
            { "SEARCH_RANGE",           ModifierProperty.SearchRange },
        };

        //--- Fields
        private AbilityDefinition source = null;
        /// <summary>
        /// Stays null until a "Properties" block is loaded or SetModifier is called; HasModifier
        /// checks for null, but GetModifier does not.
        /// </summary>
        private Dictionary<ModifierProperty, ParsedValue<ModifierProperty>> properties = null;
        private string name = null;
        /// <summary>
        /// Supplies the owning unit that hosts the timer coroutine, and is the item this ability
        /// removes itself from when the timer ends.
        /// </summary>
        Rebellion.Item.Item item = null;
        private UnityEngine.Coroutine timerRoutine = null;
        /// <summary>
        /// A value of zero or less, including this default of -1, means Activate starts no timer.
        /// </summary>
        private float duration = -1.0f;
        /// <summary>
        /// Multiplies the duration, so a duration of 5 with a scale of 2 keeps the ability for
        /// about 10 seconds.
        /// </summary>
        private float speedScale = 1.0f;
        /// <summary>
        /// Never reset, so a timer that is stopped and started again resumes from the time it had
        /// already counted.
        /// </summary>
        private float elapsed = 0.0f;

        //--- Properties
        public AbilityDefinition Source { get { return source; } }
        public string Name { get { return name; } }
        public float Duration { 
            get { return duration; }
            set { duration = value; }
        }
        public float SpeedScale { 
            get { return speedScale; } 
            set { speedScale = value; } 
        }

        //--- Static
        public static ItemAbility Create(Rebellion.Item.Item item, string name, AbilityDefinition definition, KeyValue data)
        {
            return new ItemAbility(name, definition, data, item);
        }

        //--- Methods
        public ItemAbility(string name, Rebellion.Item.Item item)
        {
            this.name = name;
            this.item = item;
        }

        /// <summary>
        /// Children other than "Properties" and "Duration" are ignored, and a null data block
        /// leaves the ability with no modifiers and no duration.
        /// </summary>
        public ItemAbility(string name, AbilityDefinition definition, KeyValue data, Rebellion.Item.Item item)
        {
            this.name = name;
            source = definition;
            this.item = item;

            if (data != null)
            {
                foreach (var entry in data.Children)
                {
                    switch (entry.Key)
                    {
                        case "Properties":
                            LoadProperties(entry); // load properties
                            break;

                        case "Duration":
                            {
                                // Without a definition the float is read directly from the entry;
                                // with one, reading goes through the definition's TryReadFloat.
                                if (definition == null)
                                    duration = entry.GetFloat();
                                else
                                    definition.TryReadFloat(entry, out duration);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Call after construction; an ability with no positive duration stays until something else
        /// removes it.
        /// </summary>
        public void Activate()
        {
            if (duration > 0.0f)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Needs item and its Owner to be non-null, since the coroutine runs on the owner's
        /// MonoBehaviour.
        /// </summary>
        public void StartTimer()
        {
            Unit2 owner = item.Owner;

            // Start continue action
            timerRoutine = owner.GetMonoBehaviour().StartCoroutine(RunTimer());
        }

        public void StopTimer()
        {
            if (timerRoutine != null)
            {
                // Stop continue action
                Unit2 owner = item.Owner;
                // The coroutine must be stopped on the same MonoBehaviour that started it, so the
                // owner is looked up again here.
                owner.GetMonoBehaviour().StopCoroutine(timerRoutine);
                timerRoutine = null;
            }
        }

        private IEnumerator RunTimer()
        {
            // The limit is recomputed on every frame, so changing Duration or SpeedScale while the
            // timer runs moves its end time.
            while (elapsed < (duration * speedScale))
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            // Cleared before RemoveModifier so that a StopTimer reached from that call finds no
            // coroutine to stop.
            timerRoutine = null;
                
            // End of ability 
            if (item != null)
                item.RemoveModifier(this);
        }

        /// <summary>
        /// Each key is split at its last two underscores; for example,
        /// "MODIFIER_PROPERTY_DAMAGE_BONUS_PERCENT" becomes operation "BONUS_PERCENT" and property
        /// "DAMAGE", while "MODIFIER_PROPERTY_MAX_AMMO_CONST" becomes "CONST" and "MAX_AMMO".
        /// </summary>
        private void LoadProperties(KeyValue data)
        {
            properties = new Dictionary<ModifierProperty, ParsedValue<ModifierProperty>>();

            // Every key is taken to begin with this 18-character prefix; it is cut off by position
            // and not checked.
            int prefixLength = "MODIFIER_PROPERTY_".Length;
            foreach (KeyValue entry in data.Children)
            {
                int lastSeparator = entry.Key.LastIndexOf('_');
                if (lastSeparator == -1)
                    Debug.LogErrorFormat("Invalid property: {0} in {1}:{2}", entry.Key, source.Name, name);

                int previousSeparator = entry.Key.LastIndexOf('_', lastSeparator - 1);
                if (previousSeparator == -1)
                    Debug.LogErrorFormat("Invalid property: {0} in {1}:{2}", entry.Key, source.Name, name);

                string operationText = string.Empty;
                int nameEnd = 0;
                // Searches only the segment between the last two underscores, so "BONUS" counts
                // there only when it is the first half of a two-part suffix such as BONUS_PERCENT.
                if (entry.Key.IndexOf("BONUS", previousSeparator + 1, lastSeparator - previousSeparator, StringComparison.Ordinal) != -1)
                {
                    // Two-part operation: the name ends before the second-to-last underscore.
                    operationText = entry.Key.Substring(previousSeparator + 1);
                    nameEnd = previousSeparator;
                }
                else
                {
                    // One-part operation: in "MODIFIER_PROPERTY_DAMAGE_BONUS" the segment checked
                    // is "DAMAGE_", so the operation is "BONUS" and the name is "DAMAGE".
                    operationText = entry.Key.Substring(lastSeparator + 1);
                    nameEnd = lastSeparator;
                }

                AbilityOperation operation;
                if (!operationLookup.TryGetValue(operationText, out operation))
                    UnityEngine.Debug.LogError("Invalid property: " + entry.Key);

                string propertyName = entry.Key.Substring(prefixLength, nameEnd - prefixLength);
                ModifierProperty property;
                if (!propertyLookup.TryGetValue(propertyName, out property))
                    UnityEngine.Debug.LogError("Invalid property: " + entry.Key);

                // The value is kept as unparsed text; with a source definition it is read through
                // TryReadString.
                string value;
                if (source == null)
                    value = entry.GetString();
                else
                    source.TryReadString(entry, out value);

                // A later key for the same property replaces an earlier one, even when the two use
                // different operations.
                properties[property] = new ParsedValue<ModifierProperty> { Value = property, Source = operation, Text = value };
            }
        }

        /// <summary>
        /// Call HasModifier first, because a missing property or a null table makes the dictionary
        /// access throw.
        /// </summary>
        public ParsedValue<ModifierProperty> GetModifier(ModifierProperty property)
        {
            return properties[property];
        }

        /// <summary>
        /// Reports false both when no properties were ever set and when this one is absent.
        /// </summary>
        public bool HasModifier(ModifierProperty property)
        {
            if (properties == null)
                return false;

            return properties.ContainsKey(property);
        }

        /// <summary>
        /// Creates the table on first use and replaces any existing entry for the property, so this
        /// is the only method here that adds an entry without loaded data.
        /// </summary>
        public void SetModifier(ModifierProperty property, AbilityOperation operation, string value)
        {
            if (properties == null)
                properties = new Dictionary<ModifierProperty, ParsedValue<ModifierProperty>>();

            properties[property] = new ParsedValue<ModifierProperty> { Value = property, Source = operation, Text = value };
        }

        /// <summary>
        /// Only updates a property that already exists; otherwise it does nothing, and the
        /// operation is kept unchanged.
        /// </summary>
        public void SetModifierValue(ModifierProperty property, float value)
        {
            ParsedValue<ModifierProperty> entry;
            if (properties != null && properties.TryGetValue(property, out entry))
            {
                // float.ToString uses the current culture, so the decimal separator in the stored
                // text follows the system locale.
                entry.Text = value.ToString();
                // The updated entry is written back so the change is kept even if ParsedValue is a
                // value type.
                properties[property] = entry;
            }
        }

        public void SetModifierValue(ModifierProperty property, int value)
        {
            ParsedValue<ModifierProperty> entry;
            if (properties != null && properties.TryGetValue(property, out entry))
            {
                entry.Text = value.ToString();
                properties[property] = entry;
            }
        }

        /// <summary>
        /// Returns the live table, not a copy, and it may be null.
        /// </summary>
        public Dictionary<ModifierProperty, ParsedValue<ModifierProperty>> GetModifiers()
        {
            return properties;
        }

        public void Release(bool force = false)
        {
            // Must run before item is cleared, because StopTimer reaches the coroutine host
            // through item.Owner.
            StopTimer();

            item = null;
        }

        /// <summary>
        /// Item, properties, duration and timer state are all ignored, so two abilities built from
        /// the same definition under the same name compare equal.
        /// </summary>
        public bool Equals(ItemAbility other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Definitions are compared by reference, so two definition objects with identical
            // content are still different sources.
            bool sameSource = (source == null && other.Source == null) || (source != null && ReferenceEquals(source, other.Source));
            bool sameName = string.Equals(name, other.Name, StringComparison.Ordinal);
            return sameSource && sameName;
        }
    }

    /// <summary>
    /// Static event keys, 26 named Token and 26 named Marker; each field is its own EventKey
    /// instance, created once when the class is first used.
    /// </summary>
    public class ModifierTokens
    {
        public static readonly Utils.EventKey TokenAlpha = new Utils.EventKey();

        public static readonly Utils.EventKey TokenBravo = new Utils.EventKey();

        public static readonly Utils.EventKey TokenCharlie = new Utils.EventKey();

        public static readonly Utils.EventKey TokenDelta = new Utils.EventKey();

        public static readonly Utils.EventKey TokenEcho = new Utils.EventKey();

        public static readonly Utils.EventKey TokenFoxtrot = new Utils.EventKey();

        public static readonly Utils.EventKey TokenGolf = new Utils.EventKey();

        public static readonly Utils.EventKey TokenHotel = new Utils.EventKey();

        public static readonly Utils.EventKey TokenIndia = new Utils.EventKey();

        public static readonly Utils.EventKey TokenJuliet = new Utils.EventKey();

        public static readonly Utils.EventKey TokenKilo = new Utils.EventKey();

        public static readonly Utils.EventKey TokenLima = new Utils.EventKey();

        public static readonly Utils.EventKey TokenMike = new Utils.EventKey();

        public static readonly Utils.EventKey TokenNovember = new Utils.EventKey();

        public static readonly Utils.EventKey TokenOscar = new Utils.EventKey();

        public static readonly Utils.EventKey TokenPapa = new Utils.EventKey();

        public static readonly Utils.EventKey TokenQuebec = new Utils.EventKey();

        public static readonly Utils.EventKey TokenRomeo = new Utils.EventKey();

        public static readonly Utils.EventKey TokenSierra = new Utils.EventKey();

        public static readonly Utils.EventKey TokenTango = new Utils.EventKey();

        public static readonly Utils.EventKey TokenUniform = new Utils.EventKey();

        public static readonly Utils.EventKey TokenVictor = new Utils.EventKey();

        public static readonly Utils.EventKey TokenWhiskey = new Utils.EventKey();

        public static readonly Utils.EventKey TokenXray = new Utils.EventKey();

        public static readonly Utils.EventKey TokenYankee = new Utils.EventKey();

        public static readonly Utils.EventKey TokenZulu = new Utils.EventKey();

        /// <summary>
        /// The Marker keys follow the same Alpha to Zulu order as the Token keys but are separate
        /// instances.
        /// </summary>
        public static readonly Utils.EventKey MarkerAlpha = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerBravo = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerCharlie = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerDelta = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerEcho = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerFoxtrot = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerGolf = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerHotel = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerIndia = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerJuliet = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerKilo = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerLima = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerMike = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerNovember = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerOscar = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerPapa = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerQuebec = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerRomeo = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerSierra = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerTango = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerUniform = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerVictor = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerWhiskey = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerXray = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerYankee = new Utils.EventKey();

        public static readonly Utils.EventKey MarkerZulu = new Utils.EventKey();
    }

}
