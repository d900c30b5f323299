using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// The weapons that NPCs, chests and drops choose from, sorted like the item ability pool into
    /// unlocked, open and unknown. Refresh rebuilds the lists; only unlocked weapons are offered.
    /// </summary>
    public sealed class NpcChoicePool : Singleton<NpcChoicePool>
    {
        private readonly List<int> _unlocks = new List<int>();
        private readonly List<int> _opens = new List<int>();
        private readonly List<int> _locks = new List<int>();

        /// <summary>
        /// The live list of unlocked weapon ids.
        /// </summary>
        public List<int> WeaponIds => _unlocks;

        public int TotalCount => _unlocks.Count + _opens.Count + _locks.Count;

        /// <summary>
        /// UnlockType 0 or an owned weapon is unlocked; UnlockType 3 whose hero requirement is met
        /// is open; anything else is unknown.
        /// </summary>
        public void Refresh()
        {
            var player = ModuleLocator.Get<PlayerData>();
            _unlocks.Clear();
            _opens.Clear();
            _locks.Clear();
            foreach (var weapon in ConfigManager.Instance.AllWeaponDatas())
            {
                int id = weapon.Id;
                if (_unlocks.Contains(id) || _opens.Contains(id) || _locks.Contains(id))
                    continue;
                if (weapon.UnlockType == 0 || player.OwnedWeaponIds.Contains(id))
                    _unlocks.Add(id);
                else if (weapon.UnlockType == 3 && player.IsRequirementMet(weapon.HeroOpen))
                    _opens.Add(id);
                else
                    _locks.Add(id);
            }
        }

        /// <summary>
        /// True when an open weapon's card is owned, so it can be unlocked now.
        /// </summary>
        public bool HasPendingChoice()
        {
            var player = ModuleLocator.Get<PlayerData>();
            return _opens.Exists(id => player.WeaponCardIds.Contains(id));
        }

        /// <summary>
        /// Only an open weapon moves to unlocked.
        /// </summary>
        public void UnlockAbility(int weaponId)
        {
            if (!_unlocks.Contains(weaponId) && _opens.Remove(weaponId))
                _unlocks.Add(weaponId);
        }

        /// <summary>
        /// Unlocked, then open, then unknown as one list; past the end gives id -1.
        /// </summary>
        public AbilityUnlockEntry GetEntryAt(int index)
        {
            if (index < _unlocks.Count)
                return new AbilityUnlockEntry(_unlocks[index], ForgeItemState.Unlock);
            index -= _unlocks.Count;
            if (index < _opens.Count)
                return new AbilityUnlockEntry(_opens[index], ForgeItemState.Open);
            index -= _opens.Count;
            if (index < _locks.Count)
                return new AbilityUnlockEntry(_locks[index], ForgeItemState.Unknow);
            return new AbilityUnlockEntry(-1, ForgeItemState.Unlock);
        }

        /// <summary>
        /// The given ids that are unlocked, in input order.
        /// </summary>
        public int[] FilterUnlocked(params int[] ids)
        {
            var result = new List<int>();
            foreach (var id in ids)
            {
                if (_unlocks.Contains(id))
                    result.Add(id);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A random unlocked weapon id; the list must not be empty.
        /// </summary>
        public int GetRandomWeaponId()
        {
            return _unlocks[Random.Range(0, _unlocks.Count)];
        }

        /// <summary>
        /// A random unlocked weapon of that quality, or any unlocked weapon when none has it. The
        /// chest type does not narrow the choice.
        /// </summary>
        public int GetRandomWeaponId(int chestType, ItemQuality quality)
        {
            var ids = UnlockedOfQuality(quality);
            return ids.Count > 0 ? ids[Random.Range(0, ids.Count)] : GetRandomWeaponId();
        }

        /// <summary>
        /// count different unlocked weapons of that quality (fewer when fewer exist); kind does not
        /// narrow the choice.
        /// </summary>
        public int[] GetModeDataByTypeWeapon(int kind, ItemQuality quality, int count)
        {
            var ids = UnlockedOfQuality(quality);
            return RandomHelper.SampleList(ids, Mathf.Min(count, ids.Count));
        }

        private List<int> UnlockedOfQuality(ItemQuality quality)
        {
            return _unlocks.FindAll(id => ConfigManager.Instance.GetWeaponData(id).Quality == (int)quality);
        }
    }
}
