namespace Melmevo.DataSource
{
    /// <summary>
    /// The kind of logger a sample came from; the stopwatch-trigger devices report the trigger as
    /// a flag instead of a time since the trigger.
    /// </summary>
    public enum VBoxType
    {
        VBox,
        Dash4,
        Trigger,
        VBoxTriggerPro,
    }

    /// <summary>
    /// One sample from the logger.
    /// </summary>
    public class VBoxData
    {
        public SpeedKilometresPerHour SpeedKilometresPerHour { get; set; }
        public double SampleRateHz { get; set; }
        public TimeSeconds UtcTime { get; set; }
        public VBoxType VBoxType { get; set; }
        /// <summary>
        /// Time since the trigger event, 0 when this sample holds no trigger.
        /// </summary>
        public double TriggerEventTimeSeconds { get; set; }
        public bool BrakeTrigger { get; set; }
        public LatitudeMinutes LatitudeYMinutes { get; set; }
        public LongitudeMinutes LongitudeXMinutes { get; set; }
        /// <summary>
        /// Heading in degrees.
        /// </summary>
        public double Heading { get; set; }
        public double LateralAccelerationG { get; set; }
        public double LongitudinalAccelerationG { get; set; }

        public VBoxData Clone()
        {
            return (VBoxData)MemberwiseClone();
        }
    }

    /// <summary>
    /// One CAN value of a sample.
    /// </summary>
    public class CanChannel
    {
        public double Value { get; private set; }

        public CanChannel(double value)
        {
            Value = value;
        }
    }

    public enum SplitType
    {
        Start,
        Split,
        Finish,
    }

    /// <summary>
    /// A timing line given by its point and a point before it on the approach; the line crossed
    /// is perpendicular to the two, through the first.
    /// </summary>
    public class SplitPoint
    {
        public SplitType Type { get; private set; }
        public string Name { get; private set; }
        public LongitudeMinutes LongitudeMinutes { get; private set; }
        public LatitudeMinutes LatitudeMinutes { get; private set; }
        public LongitudeMinutes LongitudeMinutesMinus10 { get; private set; }
        public LatitudeMinutes LatitudeMinutesMinus10 { get; private set; }

        public SplitPoint(SplitType Type, string Name, LongitudeMinutes longitudeMinutes, LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutesMinus10, LatitudeMinutes latitudeMinutesMinus10)
        {
            this.Type = Type;
            this.Name = Name;
            LongitudeMinutes = longitudeMinutes;
            LatitudeMinutes = latitudeMinutes;
            LongitudeMinutesMinus10 = longitudeMinutesMinus10;
            LatitudeMinutesMinus10 = latitudeMinutesMinus10;
        }
    }
}
