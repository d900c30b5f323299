/*
 * Turns an integer into a bindable fraction of MaxIntValue, and raises a change only when the
 * fraction actually changes.
 */
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class IntPropertyPercentUI : NotifyPropertyBehavior
    {
        private int _Value;

        private float _Percent;

        public int MaxIntValue;

        public int Value
        {
            get => _Value;
            set
            {
                _Value = value;
                // Float division: Value 25 with MaxIntValue 200 gives 0.125. A zero MaxIntValue
                // gives infinity, or NaN when Value is also 0.
                Percent = (float)_Value / MaxIntValue;
            }
        }

        [Binding]
        public float Percent
        {
            get => _Percent;
            set
            {
                if (_Percent == value)
                {
                    return;
                }
                _Percent = value;
                RaisePropertyChanged(nameof(Percent));
            }
        }
    }
}
