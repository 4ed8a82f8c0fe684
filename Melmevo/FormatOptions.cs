/*
 * Holds the display units for speed, distance and acceleration in one shared instance and tells
 * listeners when any of them changes. Each UnitFormat gets a callback at construction that raises
 * FormatOptions.PropertyChanged with the name of the property it sits under, so a change to
 * Speed.Units is reported as "Speed" rather than "Units". Setting a unit to the value it already
 * holds raises nothing. Units start at each enum's first member: km/h, metres and g.
 */
using System;
using System.ComponentModel;

namespace Melmevo.DataSource
{
    public enum SpeedUnit
    {
        KilometresPerHour,
        FeetPerSecond,
        KnotsPerHour,
        MilesPerHour,
        MetresPerSecond,
    }

    public enum DistanceUnit
    {
        Metres,
        Feet,
    }

    public enum AccelerationUnit
    {
        G,
        FeetPerSecondSquared,
        MetresPerSecondSquared,
    }

    /// <summary>
    /// The units values are shown in; raises PropertyChanged when one of them changes.
    /// </summary>
    public sealed class FormatOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// The instance is created once, and the constructor is private, so every caller reads and
        /// changes the same unit choices.
        /// </summary>
        private static readonly FormatOptions instance = new FormatOptions();
        public static FormatOptions Instance
        {
            get { return instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UnitFormat<SpeedUnit> Speed { get; private set; }
        public UnitFormat<DistanceUnit> Distance { get; private set; }
        public UnitFormat<AccelerationUnit> Acceleration { get; private set; }

        private FormatOptions()
        {
            Speed = new UnitFormat<SpeedUnit>(() => OnNotify("Speed"));
            Distance = new UnitFormat<DistanceUnit>(() => OnNotify("Distance"));
            Acceleration = new UnitFormat<AccelerationUnit>(() => OnNotify("Acceleration"));
        }

        private void OnNotify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The unit chosen for one kind of value.
    /// </summary>
    public class UnitFormat<T> where T : struct, Enum
    {
        private readonly Action changed;
        private T units;

        internal UnitFormat(Action changed)
        {
            this.changed = changed;
        }

        public T Units
        {
            get { return units; }
            set
            {
                if (!units.Equals(value))
                {
                    units = value;
                    changed();
                }
            }
        }
    }
}
