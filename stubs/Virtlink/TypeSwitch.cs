// Stand-in for Virtlink's TypeSwitch: runs the handler of the first case whose type the value has.
using System;

namespace Virtlink
{
    public static class TypeSwitch
    {
        public static TypeSwitch<T> On<T>(T value)
        {
            return new TypeSwitch<T>(value);
        }
    }

    public sealed class TypeSwitch<T>
    {
        private readonly T value;
        private bool handled;

        internal TypeSwitch(T value)
        {
            this.value = value;
        }

        /// <summary>Calls action when the value is a TCase and no earlier case matched.</summary>
        public TypeSwitch<T> Case<TCase>(Action<TCase> action) where TCase : T
        {
            if (!handled && value is TCase matched)
            {
                handled = true;
                action(matched);
            }
            return this;
        }
    }
}
