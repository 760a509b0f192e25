using System;

namespace DG.DB
{
    /// <summary>
    /// A money amount as Command and Results pass it: four decimal places, as SQL Server's money type.
    /// </summary>
    public struct currency
    {
        private readonly decimal _value;

        public currency(decimal value)
        {
            _value = Math.Round(value, 4, MidpointRounding.AwayFromZero);
        }

        public static explicit operator currency(double value) => new currency((decimal)value);
        public static explicit operator currency(decimal value) => new currency(value);
        public static explicit operator double(currency value) => (double)value._value;
        public static explicit operator decimal(currency value) => value._value;

        public override string ToString() => _value.ToString();
    }
}
