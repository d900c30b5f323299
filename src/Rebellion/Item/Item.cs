using System.Collections.Generic;
using KVLib;
using Rebellion.Abilities;

namespace Rebellion.Item
{
    /// <summary>
    /// An item a unit holds (ornament, or the base of every weapon): its owner, its intrinsic
    /// abilities from the table, its random abilities in SlotCount slots, and the item modifiers
    /// (ItemAbility) that change its properties.
    /// </summary>
    public class Item : ItemBase
    {
        protected int _slotCount;
        private KeyValue[] _randomAbilityDatas;
        private List<KeyValue> _intrinsicAbilityDatas;
        private readonly List<ItemAbility> _modifiers = new List<ItemAbility>();
        private readonly List<object> _properties = new List<object>();

        public Unit2 Owner { get; set; }

        public int InstanceId { get; set; }

        /// <summary>
        /// True until an ability of the item marks its first pick-up as spent.
        /// </summary>
        public bool IsFirstPickup { get; set; } = true;

        public int SlotCount
        {
            get => _slotCount;
            set => _slotCount = value;
        }

        public KeyValue[] RandomAbilityDatas => _randomAbilityDatas;

        public List<KeyValue> IntrinsicAbilityDatas => _intrinsicAbilityDatas;

        public Item(ItemDataBase data, int level, ItemQuality quality, int count = 0) : base(data, level, quality)
        {
            _slotCount = count;
            // A weapon dropped or given with slots shows them empty from the start (ability pick-ups fill them).
            if (count > 0)
                EnsureSlots();
        }

        /// <summary>
        /// Reads the table's Abilities from its AbilityFile; names the file lacks are skipped.
        /// </summary>
        public void LoadIntrinsicAbilities()
        {
            _intrinsicAbilityDatas = new List<KeyValue>();
            var itemData = _data as ItemData;
            if (itemData == null || string.IsNullOrEmpty(itemData.AbilityFile) || itemData.Abilities == null)
                return;
            foreach (var name in itemData.Abilities)
            {
                var kv = ConfigManager.Instance.GetAbility(itemData.AbilityFile, name);
                if (kv != null)
                    _intrinsicAbilityDatas.Add(kv);
            }
        }

        public bool HasIntrinsicAbility(string name)
        {
            return _intrinsicAbilityDatas != null && _intrinsicAbilityDatas.Exists(kv => kv.Key == name);
        }

        public void AddIntrinsicAbilityData(KeyValue ability)
        {
            if (_intrinsicAbilityDatas == null)
                _intrinsicAbilityDatas = new List<KeyValue>();
            _intrinsicAbilityDatas.Add(ability);
        }

        /// <summary>
        /// Fills the slots in order; abilities past SlotCount are left out.
        /// </summary>
        public void AddRandomAbilityDatas(KeyValue[] abilities)
        {
            EnsureSlots();
            for (int i = 0; i < abilities.Length && i < _randomAbilityDatas.Length; i++)
                _randomAbilityDatas[i] = abilities[i];
        }

        public void AddRandomAbilityData(KeyValue ability, int slot)
        {
            EnsureSlots();
            _randomAbilityDatas[slot] = ability;
        }

        /// <summary>
        /// One more random-ability slot, left empty (an upgrade table's reward).
        /// </summary>
        public void AddRandomSlot()
        {
            _slotCount++;
            EnsureSlots();
        }

        public void RemoveRandomAbilityAt(int slot)
        {
            if (_randomAbilityDatas != null && slot >= 0 && slot < _randomAbilityDatas.Length)
                _randomAbilityDatas[slot] = null;
        }

        public void RemoveRandomAbilityByKey(string key)
        {
            if (_randomAbilityDatas == null)
                return;
            for (int i = 0; i < _randomAbilityDatas.Length; i++)
            {
                if (_randomAbilityDatas[i] != null && _randomAbilityDatas[i].Key == key)
                {
                    _randomAbilityDatas[i] = null;
                    return;
                }
            }
        }

        private void EnsureSlots()
        {
            if (_randomAbilityDatas == null)
            {
                _randomAbilityDatas = new KeyValue[_slotCount];
            }
            else if (_randomAbilityDatas.Length < _slotCount)
            {
                System.Array.Resize(ref _randomAbilityDatas, _slotCount);
            }
        }

        public ItemAbility FindModifierByName(string name)
        {
            return _modifiers.Find(m => m.Name == name);
        }

        public void AddModifier(ItemAbility modifier)
        {
            _modifiers.Add(modifier);
            modifier.Activate();
            ApplyModifierFlags(modifier);
        }

        public void RemoveModifier(ItemAbility modifier)
        {
            if (!_modifiers.Remove(modifier))
                return;
            modifier.Release();
            ApplyModifierFlags(modifier);
        }

        /// <summary>
        /// Removes the modifiers of that name; a null source matches any source.
        /// </summary>
        public void RemoveModifiersByNameAndAbility(string name, AbilityDefinition source)
        {
            var removed = _modifiers.FindAll(m => m.Name == name && (source == null || ReferenceEquals(m.Source, source)));
            foreach (var modifier in removed)
                RemoveModifier(modifier);
        }

        /// <summary>
        /// Recomputes one property from the modifiers.
        /// </summary>
        public void ApplyModifierFlags(ModifierProperty property)
        {
            OnModifierFlagApplied(ToFlag(property));
        }

        private void ApplyModifierFlags(ItemAbility modifier)
        {
            var properties = modifier.GetModifiers();
            if (properties == null)
                return;
            ItemFlag flags = 0;
            foreach (var property in properties.Keys)
                flags |= ToFlag(property);
            foreach (var flag in flags.GetSetFlags())
                OnModifierFlagApplied(flag);
        }

        private static ItemFlag ToFlag(ModifierProperty property)
        {
            return (ItemFlag)(1 << (int)property);
        }

        public T GetProperty<T>() where T : class
        {
            foreach (var property in _properties)
            {
                if (property is T found)
                    return found;
            }
            return null;
        }

        public T GetOrCreateProperty<T>() where T : class, new()
        {
            var property = GetProperty<T>();
            if (property == null)
            {
                property = new T();
                _properties.Add(property);
            }
            return property;
        }

        /// <summary>
        /// Sets the property of that type, replacing one already set.
        /// </summary>
        public void SetProperty(object property)
        {
            _properties.RemoveAll(p => p.GetType() == property.GetType());
            _properties.Add(property);
        }

        /// <summary>
        /// baseValue changed by every modifier of the property: a Constant sets it (the last one
        /// wins), Bonus adds, BonusPercent adds that percent of it, Percent scales the whole by
        /// that percent. Example: base 10, Bonus 2, BonusPercent 50, Percent 200 gives
        /// (10 + 2) × 1.5 × 2 = 36.
        /// </summary>
        protected void ComputeModifiedFloat(float baseValue, ItemFlag flag, out float result)
        {
            float value = baseValue;
            float bonus = 0f;
            float bonusPercent = 0f;
            float scale = 1f;
            foreach (var modifier in _modifiers)
            {
                var properties = modifier.GetModifiers();
                if (properties == null)
                    continue;
                foreach (var pair in properties)
                {
                    if (ToFlag(pair.Key) != flag)
                        continue;
                    float amount = pair.Value.ParseFloat();
                    switch (pair.Value.Source)
                    {
                        case AbilityOperation.Constant:
                            value = amount;
                            break;
                        case AbilityOperation.Bonus:
                            bonus += amount;
                            break;
                        case AbilityOperation.BonusPercent:
                            bonusPercent += amount;
                            break;
                        case AbilityOperation.Percent:
                            scale *= amount / 100f;
                            break;
                    }
                }
            }
            result = (value + bonus) * (1f + bonusPercent / 100f) * scale;
        }

        protected void ComputeModifiedInt(int baseValue, ItemFlag flag, out int result)
        {
            ComputeModifiedFloat(baseValue, flag, out float value);
            result = (int)value;
        }

        /// <summary>
        /// Called for each property whose modifiers changed; the item kinds recompute it.
        /// </summary>
        protected virtual void OnModifierFlagApplied(ItemFlag flag)
        {
        }
    }
}
