/*
 * Holds one passive ability's key-value data, its unlock state, index and visibility for item
 * controllers to read. No setter raises change notifications, so later changes reach bound views
 * only when a controller reads them again.
 */
using UnityWeld.Binding;
using KVLib;

namespace Rebellion
{
    [Binding]
    public sealed class PassiveAbilityViewModel
    {
        #region Prop

        public KeyValue Ability { get; private set; }

        public int PassiveId { get; private set; }

        private bool _Unlocked;

        [Binding]
        public bool Unlocked
        {
            get => _Unlocked;
            set => _Unlocked = value;
        }

        private bool _Visible;

        public bool Visible
        {
            get => _Visible;
            set => _Visible = value;
        }

        #endregion

        #region Ctor

        public PassiveAbilityViewModel(KeyValue keyValue, bool unlocked, bool isEmpty, int abilityIndex)
        {
            Ability = keyValue;
            Unlocked = unlocked;
            // The constructor's abilityIndex is stored as PassiveId.
            PassiveId = abilityIndex;
            // Visible is taken from the isEmpty argument.
            Visible = isEmpty;
        }

        #endregion
    }
}
