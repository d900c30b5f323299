/*
 * Exposes a bindable Percent, the ratio of Value to MaxFloatValue, and raises a change
 * notification only when that ratio actually changes.
 */
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
[Binding]
public class FloatPropertyPercentUI : NotifyPropertyBehavior
{
    public float MaxFloatValue;
    private float floatValue;
    public float Value {
        get { return floatValue; }
        set {
            floatValue = value;
            // A zero MaxFloatValue gives infinity or NaN here instead of an exception; for
            // example, a Value of 25 with a MaxFloatValue of 100 gives 0.25.
            Percent=floatValue/MaxFloatValue;
        }
    }

    private float percent;
    [Binding]
    public float Percent {
        get { return percent; }
        set {
            if (percent==value)
                return;

            percent=value;
            RaisePropertyChanged("Percent");
        }
    }
}
}
