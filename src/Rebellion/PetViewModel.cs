/*
 * Wraps one PetData for a bindable list cell, exposing its texture and a settable unlocked flag.
 */
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PetViewModel
    {
        [Binding]
        public string Texture
        {
            get; private set;
        }

        [Binding]
        public bool Unlocked
        {
            get; set;
        }

        public PetData Data
        {
            get; private set;
        }

        public PetViewModel(PetData petData, bool unlocked)
        {
            Data = petData;
            // Texture is copied from the data once. Unlocked can change later, but its setter
            // raises no notification.
            Unlocked = unlocked;

            Texture = petData.Texture;
        }
    }
}
