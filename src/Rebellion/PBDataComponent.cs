/*
 * Combat stats that keep most values in StatStore under string keys as well as in private fields.
 * Each guarded property encodes and saves its value through StatStore when set. When read, it adds
 * the key's salt to the cached field and checks the sum against the store's total. On a mismatch
 * it reports to PlayerData and rebuilds the field from the store before decoding it. On the first
 * set, the key gets this instance's hash code appended, and every constructor does that set, so
 * later reads use the per-instance key. Classes deriving from NotifyingStat raise Changed from
 * some setters; the rest, and the plain float and mode holders, raise nothing.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Base for stats whose setters announce new values: subclasses call RaiseChanged after saving,
    /// and each listener receives the stat object itself.
    /// </summary>
    public abstract class NotifyingStat : StatBase
    {
        public event Action<StatBase> Changed;

        protected void RaiseChanged()
        {
            // With no subscribers Changed is null and the call does nothing.
            Changed?.Invoke(this);
        }
    }

    // Just Int type
    public sealed class Health2 : NotifyingStat
    {
        /// <summary>
        /// Becomes true once the hash code suffix is on valueKey, so it is appended only once.
        /// Appending on every set would move the stat to a new key each time and leave the earlier
        /// entry behind.
        /// </summary>
        private bool valueKeySalted = false;
        /// <summary>
        /// Encoded form as passed to StatStore, not the number callers see; ToDisplayValue turns it
        /// back.
        /// </summary>
        private int storedValue = 0;
        public int Current
        {
            // The field plus the key's salt must equal the store's total. Example: storedValue 40,
            // salt 7, total 47 passes. If the total reads 50, the error is reported and
            // storedValue becomes 43, so the store wins over the field.
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotal(valueKey);
                var check = storedValue + currentValue;
                if (check != pureValue)
                {
                    // Reported before the repair, so the message carries the display form of the
                    // old field value.
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayValue(valueKey, storedValue).ToString()); ;
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(valueKey, storedValue);
            }
            set
            {
                // A value above Max is dropped without saving, salting, raising Changed or
                // reporting anything. For this reason the constructor assigns Max first.
                if (value > Max) return;
                if (!valueKeySalted)
                {
                    // Adding an int to a string appends the hash code's decimal digits, giving
                    // this instance its own key text as far as hash codes differ.
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                // The salted key is also passed to the encoder, so this encoding and the getter's
                // ToDisplayValue use the same key.
                storedValue = StatStore.ToStoredValue(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
                // Raised only after the field and the store are both updated.
                RaiseChanged();
            }
        }
        /// <summary>
        /// Field initializers run before any constructor body, so the key already holds its base
        /// text when the first set appends the suffix.
        /// </summary>
        private String valueKey = "Health_Value";

        /// <summary>
        /// Armor is a plain field: it is not stored, not checked, and raises no Changed.
        /// </summary>
        private int armor;
        public int Armor
        {
            get
            {
                return armor;
            }
            set
            {
                armor = value;
            }
        }

        /// <summary>
        /// Same salting rule as valueKey, applied to maxKey on the first Max set.
        /// </summary>
        private bool maxKeySalted = false;
        private int storedMax = 0;
        public int Max
        {
            get
            {
                // Same check-and-repair as Current, against maxKey.
                var currentValue = StatStore.GetSalt(maxKey);
                var pureValue = StatStore.GetTotal(maxKey);
                var check = storedMax + currentValue;
                if (check != pureValue)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(maxKey, StatStore.ToDisplayValue(maxKey, storedMax).ToString()); ;
                    storedMax = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(maxKey, storedMax);
            }
            set
            {
                // Unlike Current, Max takes any value, and lowering it does not clamp an already
                // stored Current.
                if (!maxKeySalted)
                {
                    maxKey += this.GetHashCode();
                    maxKeySalted = true;
                }
                storedMax = StatStore.ToStoredValue(maxKey, value);
                StatStore.SaveValue(maxKey, storedMax);
                RaiseChanged();
            }
        }
        private String maxKey = "Health_MaxValue";
        /// <summary>
        /// Max is set before Current because the Current setter compares against Max. With
        /// Health2(100), Max becomes 100, and Current 100 passes since 100 &gt; 100 is false.
        /// </summary>
        public Health2(int initialValue)
        {
            this.Armor = initialValue;
            this.Max = initialValue;

            this.Current = initialValue;
        }

    }

    // Just Float type
    
    public sealed class Speed2 : StatBase
    {
        /// <summary>
        /// Speed2 derives from StatBase directly, so neither Base nor Value raises an event; Base
        /// and Value are stored under separate keys and setting one never changes the other.
        /// </summary>
        private bool baseKeySalted = false;
        private float storedBase = 0;
        public float Base
        {
            get
            {
                var currentValue = StatStore.GetSalt(baseKey);
                var pureValue = StatStore.GetTotalFloat(baseKey);
                var check = storedBase + currentValue;
                // Float stats compare with Mathf.Approximately instead of ==, so tiny rounding
                // gaps between field plus salt and the store total are not reported.
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(baseKey, StatStore.ToDisplayFloat(baseKey, storedBase).ToString());
                    // The store's total minus the salt becomes the new cached value, as in the
                    // integer stats.
                    storedBase = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(baseKey, storedBase);
            }
            set
            {
                if (!baseKeySalted)
                {
                    // Appended once, guarded by baseKeySalted, the same way the integer stats do
                    // it.
                    baseKey += this.GetHashCode();
                    baseKeySalted = true;
                }
                storedBase = StatStore.ToStoredFloat(baseKey, value);
                StatStore.SaveValue(baseKey, storedBase);
            }
        }
        private String baseKey = "Speed_Base";

        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "Speed_Value";

        /// <summary>
        /// The parameterless constructor starts both values at 0, and both keys get salted here.
        /// </summary>
        public Speed2()
        {
            this.Base = 0f;

            this.Value = 0f;
        }

        public Speed2(float initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }

    }
    
    // Just Float type
    public sealed class BulletSpeedMultiplier2 : NotifyingStat
    {
        /// <summary>
        /// Base is a plain field with a public setter: it is never saved to StatStore, never
        /// checked and never raises Changed; only Value is guarded.
        /// </summary>
        private float baseValue = 0;
        public float Base
        {
            get
            {
                return baseValue;
            }
            set
            {
                baseValue = value;
            }
        }

        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                // Same approximate check and repair as Speed2, against this class's own key.
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
                // Only Value notifies listeners; changing Base does not.
                RaiseChanged();
            }
        }
        private String valueKey = "BulletSpeedMultipier_Value";

        /// <summary>
        /// Both Base and Value default to 1.
        /// </summary>
        public BulletSpeedMultiplier2()
        {
            this.Base = 1f;
            this.Value = 1f;
        }

        public BulletSpeedMultiplier2(float initialValue)
        {
            this.Base = initialValue;
            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Same guarded Base and Value pair as Speed2, each under its own key. Neither setter raises an
    /// event because the class derives from StatBase.
    /// </summary>
    public sealed class Damage2 : StatBase
    {
        private bool baseKeySalted = false;
        private float storedBase = 0;
        public float Base
        {
            get
            {
                var currentValue = StatStore.GetSalt(baseKey);
                var pureValue = StatStore.GetTotalFloat(baseKey);
                var check = storedBase + currentValue;
                // Same approximate comparison as Speed2.Base; a mismatch is reported and the field
                // rebuilt from the store.
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(baseKey, StatStore.ToDisplayFloat(baseKey, storedBase).ToString());
                    storedBase = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(baseKey, storedBase);
            }
            set
            {
                if (!baseKeySalted)
                {
                    baseKey += this.GetHashCode();
                    baseKeySalted = true;
                }
                storedBase = StatStore.ToStoredFloat(baseKey, value);
                StatStore.SaveValue(baseKey, storedBase);
            }
        }
        private String baseKey = "Damage_Base";

        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "Damage_Value";

        /// <summary>
        /// Both start at 0, which also salts both keys.
        /// </summary>
        public Damage2()
        {
            this.Base = 0f;

            this.Value = 0f;
        }

        public Damage2(float initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Base has a private setter, so only the constructors change it. Value is guarded and raises
    /// Changed after each save.
    /// </summary>
    public sealed class BodyDamage : NotifyingStat
    {
        private float baseValue = 0;
        public float Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }

        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
                RaiseChanged();
            }
        }
        private String valueKey = "BodyAruaDamage_Value";

        public BodyDamage()
        {
            // Base and Value default to 1; Base stays a plain field that is never stored or
            // checked.
            this.Base = 1f;

            this.Value = 1f;
        }

        public BodyDamage(float initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Same shape as BodyDamage: a private plain Base and a guarded Value that raises Changed.
    /// </summary>
    public sealed class SummonDamage2 : NotifyingStat
    {
        private float baseValue = 0;
        public float Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }

        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
                // Raised after the store is updated, so listeners are told only about saved
                // values.
                RaiseChanged();
            }
        }
        private String valueKey = "SummonDamage_Value";

        public SummonDamage2()
        {
            this.Base = 1f;

            this.Value = 1f;
        }

        public SummonDamage2(float initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }
    /// <summary>
    /// Integer stat with exact comparison; only Value is guarded, Base is a private plain field.
    /// </summary>
    public sealed class DamageAlleviation2 : StatBase
    {
        private int baseValue = 0;
        public int Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }


        private bool valueKeySalted = false;
        private int storedValue = 0;
        public int Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotal(valueKey);
                var check = storedValue + currentValue;
                // Integers compare with != because there is no rounding to tolerate.
                if (check != pureValue)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayValue(valueKey, storedValue).ToString()); ;
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredValue(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "DamageAlleviation_Value";

        public DamageAlleviation2()
        {
            // The parameterless constructor uses 100 for Base.
            this.Base = 100;

            // Copied from Base after Base is assigned, so both start at 100.
            this.Value = Base;
        }

        public DamageAlleviation2(int initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }
    /// <summary>
    /// Same layout as DamageAlleviation2, but the parameterless constructor starts both values at
    /// 0.
    /// </summary>
    public sealed class DamageReduction : StatBase
    {
        private int baseValue = 0;
        public int Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }


        private bool valueKeySalted = false;
        private int storedValue = 0;
        public int Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotal(valueKey);
                var check = storedValue + currentValue;
                if (check != pureValue)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayValue(valueKey, storedValue).ToString()); ;
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredValue(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "DamageReduce_Value";

        public DamageReduction()
        {
            this.Base = 0;

            this.Value = Base;
        }

        public DamageReduction(int initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Integer stat laid out like DamageReduction, with its own key and a default of 0.
    /// </summary>
    public sealed class MaxTakeDamage2 : StatBase
    {
        private int baseValue = 0;
        public int Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }


        private bool valueKeySalted = false;
        private int storedValue = 0;
        public int Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotal(valueKey);
                var check = storedValue + currentValue;
                if (check != pureValue)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayValue(valueKey, storedValue).ToString()); ;
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredValue(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "MaxTakeDamage_Value";

        public MaxTakeDamage2()
        {
            this.Base = 0;

            // Value follows Base, so both are 0 here.
            this.Value = Base;
        }

        public MaxTakeDamage2(int initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }
    /// <summary>
    /// Counterpart to MaxTakeDamage2 with the same layout and the same default of 0.
    /// </summary>
    public sealed class MinTakeDamage2 : StatBase
    {
        private int baseValue = 0;
        public int Base
        {
            get
            {
                return baseValue;
            }
            private set
            {
                baseValue = value;
            }
        }

        private bool valueKeySalted = false;
        private int storedValue = 0;
        public int Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotal(valueKey);
                var check = storedValue + currentValue;
                if (check != pureValue)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayValue(valueKey, storedValue).ToString()); ;
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayValue(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredValue(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "MinTakeDamage_Value";

        public MinTakeDamage2()
        {
            this.Base = 0;

            // Value follows Base, so both are 0 here.
            this.Value = Base;
        }

        public MinTakeDamage2(int initialValue)
        {
            this.Base = initialValue;

            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Only a guarded float Value, with no Base and no event.
    /// </summary>
    public sealed class ContactDamage2 : StatBase
    {
        private bool valueKeySalted = false;
        private float storedValue = 0;
        public float Value
        {
            get
            {
                var currentValue = StatStore.GetSalt(valueKey);
                var pureValue = StatStore.GetTotalFloat(valueKey);
                var check = storedValue + currentValue;
                if (!Mathf.Approximately(check, pureValue))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(valueKey, StatStore.ToDisplayFloat(valueKey, storedValue).ToString());
                    storedValue = pureValue - currentValue;
                }
                return StatStore.ToDisplayFloat(valueKey, storedValue);
            }
            set
            {
                if (!valueKeySalted)
                {
                    valueKey += this.GetHashCode();
                    valueKeySalted = true;
                }
                storedValue = StatStore.ToStoredFloat(valueKey, value);
                StatStore.SaveValue(valueKey, storedValue);
            }
        }
        private String valueKey = "ContactDamage_Value";

        /// <summary>
        /// The int argument converts implicitly to float on assignment; this is the only
        /// constructor.
        /// </summary>
        public ContactDamage2(int initialValue)
        {
            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Plain float in a field: nothing goes to StatStore, nothing is checked or reported, and no
    /// event is raised.
    /// </summary>
    public sealed class FloatStat2 : StatBase
    {
        private float amount = 0f;
        public float Value
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }

        public FloatStat2(float initialValue)
        {
            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Same plain field storage as FloatStat2, with no StatStore key or check.
    /// </summary>
    public sealed class FloatModifier : StatBase
    {
        private float amount = 0f;
        public float Value
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }

        public FloatModifier(float initialValue)
        {
            this.Value = initialValue;
        }
    }

    /// <summary>
    /// Holds an ActionMode in a public field with no storage or check.
    /// </summary>
    public sealed class ModeHolder : StatBase
    {
        public ActionMode Mode;

        public ModeHolder(ActionMode initialValue)
        {
            this.Mode = initialValue;
        }

        public ModeHolder()
        {
            // The parameterless constructor picks ActionMode.Normal.
            this.Mode = ActionMode.Normal;
        }
    }

    /// <summary>
    /// A unit component that UnitController initializes with its unit.
    /// </summary>
    public interface IInitializable
    {
        void Init(Unit2 unit);
    }
}
