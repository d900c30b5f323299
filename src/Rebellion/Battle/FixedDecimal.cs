using System.Globalization;

namespace Rebellion.Battle
{
    /// <summary>
    /// An exact decimal value of the battle, shown in invariant form.
    /// </summary>
    public struct FixedDecimal
    {
        private decimal value;

        public static readonly FixedDecimal DefaultValue = FromValue(0m);

        public static string DefaultText
        {
            get { return DefaultValue.ToString(); }
        }

        public static FixedDecimal FromValue(decimal value)
        {
            return new FixedDecimal { value = value };
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
