/*
 * Turns the units currently chosen in the shared FormatOptions instance into chart titles and
 * conversion factors. Each UnitStrings property reads the unit again on every get, so a title
 * follows the selection at the moment it is read, and formats it as "Name (unit text)".
 * GetMultipliers returns the factors that turn values stored in metres, km/h and g into the chosen
 * distance, speed and acceleration units.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;

namespace BrakeTest
{
    /// <summary>
    /// Chart titles with the unit selected now.
    /// </summary>
    public class UnitStrings
    {
        public string TriggerSpeed
        {
            get { return Title("Trigger Speed", FormatOptions.Instance.Speed.Units); }
        }
        public string CorrectedDistance
        {
            get { return Title("Corrected Distance", FormatOptions.Instance.Distance.Units); }
        }
        public string BrakeDistance
        {
            get { return Title("Brake Distance", FormatOptions.Instance.Distance.Units); }
        }
        public string AverageDecel
        {
            get { return Title("Average Decel", FormatOptions.Instance.Acceleration.Units); }
        }

        private static string Title(string name, Enum units)
        {
            // With Speed set to MilesPerHour this gives "Trigger Speed (Miles Per Hour)": the enum
            // name is split before each inner capital, unless the value carries a Description.
            return string.Format("{0} ({1})", name, GlobalisedEnumConverter.ConvertToString(units));
        }
    }

    static class Helper
    {
        /// <summary>
        /// What a value in metres, km/h and g is multiplied by to show it in the units selected now.
        /// </summary>
        internal static void GetMultipliers(out double distanceMultiplier, out double speedMultiplier, out double accelerationMultiplier)
        {
            switch (FormatOptions.Instance.Speed.Units)
            {
                case SpeedUnit.FeetPerSecond:
                    speedMultiplier = SpeedConstants.KilometresPerHourToFeetPerSecond;
                    break;
                case SpeedUnit.KnotsPerHour:
                    speedMultiplier = SpeedConstants.KilometresPerHourToKnots;
                    break;
                case SpeedUnit.MilesPerHour:
                    speedMultiplier = SpeedConstants.KilometresPerHourToMilesPerHour;
                    break;
                case SpeedUnit.MetresPerSecond:
                    speedMultiplier = SpeedConstants.KilometresPerHourToMetresPerSecond;
                    break;
                // KilometresPerHour lands here because stored speeds are already in km/h. For
                // MetresPerSecond, 72 km/h × (1 / 3.6) gives 20 m/s.
                default:
                    speedMultiplier = 1;
                    break;
            }
            // Any unit other than Metres is treated as feet, so 100 m becomes about 328.08 ft (100
            // / 0.3048).
            distanceMultiplier = FormatOptions.Instance.Distance.Units == DistanceUnit.Metres ? 1 : DistanceConstants.MetresToFeet;
            switch (FormatOptions.Instance.Acceleration.Units)
            {
                case AccelerationUnit.FeetPerSecondSquared:
                    accelerationMultiplier = AccelerationConstants.GToFeetPerSecondSquared;
                    break;
                case AccelerationUnit.MetresPerSecondSquared:
                    accelerationMultiplier = AccelerationConstants.GToMetresPerSecondSquared;
                    break;
                // G lands here because stored accelerations are already in g.
                default:
                    accelerationMultiplier = 1;
                    break;
            }
        }
    }
}
