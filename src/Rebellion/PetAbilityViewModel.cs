/*
 * Holds one pet ability row for UnityWeld binding: whether it is enabled, its icon and its
 * localized description.
 */
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PetAbilityViewModel
    {
        [Binding]
        public bool Enable
        {
            get;private set;
        }

        [Binding]
        public Sprite Icon
        {
            get; private set;
        }

        [Binding]
        public string Description
        {
            get; private set;
        }

        /// <summary>
        /// Values are set once here, because every setter is private and nothing raises change
        /// notifications.
        /// </summary>
        public PetAbilityViewModel(bool enable, Sprite icon, string description)
        {
            Enable = enable;
            Icon = icon;
            Description = description;
        }
    }
}
