using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Melmevo.Core
{
    public enum ValueIs
    {
        LessThan,
        Equal,
        GreaterThan,
    }

    public static class Maths
    {
        public static double Round(double value, uint decimalPlaces)
        {
            return Math.Round(value, (int)decimalPlaces);
        }

        /// <summary>
        /// The fraction of the way from now back to old at which target lies: 0 at now, 1 at old.
        /// </summary>
        public static double Interpolate(double now, double old, double target)
        {
            return (now - target) / (now - old);
        }

        /// <summary>
        /// The y at x on the straight line through (x1, y1) and (x0, y0).
        /// </summary>
        public static double FindExactValue(double x1, double x0, double x, double y1, double y0)
        {
            return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }

        public static ValueIs Compare(double a, double b)
        {
            if (a < b)
                return ValueIs.LessThan;
            return a > b ? ValueIs.GreaterThan : ValueIs.Equal;
        }
    }

    public static class SpeedConstants
    {
        public const double KilometresPerHourToFeetPerSecond = 1000 / (0.3048 * 3600);
        public const double KilometresPerHourToKnots = 1000 / 1852.0;
        public const double KilometresPerHourToMilesPerHour = 1000 / 1609.344;
        public const double KilometresPerHourToMetresPerSecond = 1 / 3.6;
        /// <summary>
        /// Below this the vehicle is taken as stopped.
        /// </summary>
        public const double MinimumSpeedKilometresPerHour = 0.5;
    }

    public static class DistanceConstants
    {
        public const double MetresToFeet = 1 / 0.3048;
    }

    public static class AccelerationConstants
    {
        public const double GToMetresPerSecondSquared = 9.80665;
        public const double GToFeetPerSecondSquared = GToMetresPerSecondSquared / 0.3048;
    }

    public static class GlobalisedEnumConverter
    {
        /// <summary>
        /// The value's Description, or else its name with a space before each inner capital.
        /// </summary>
        public static string ConvertToString(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}

namespace Melmevo.FileRoutines
{
    public static class Calculate
    {
        /// <summary>
        /// The previous distance plus the distance covered at the mean of the two speeds (km/h)
        /// over the given seconds.
        /// </summary>
        public static Melmevo.DataSource.DistanceMetres Distance(Melmevo.DataSource.DistanceMetres previous, Melmevo.DataSource.DataNowAndThen speedsKmh, double seconds)
        {
            return previous + (speedsKmh.Now + speedsKmh.Old) / 2 * Melmevo.Core.SpeedConstants.KilometresPerHourToMetresPerSecond * seconds;
        }
    }
}

namespace Globalised_Enum
{
    /// <summary>
    /// Shows an enum value as its display text.
    /// </summary>
    public class GlobalisedStringConverter : EnumConverter
    {
        public GlobalisedStringConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
                return Melmevo.Core.GlobalisedEnumConverter.ConvertToString((Enum)value);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
