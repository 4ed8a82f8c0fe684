namespace Melmevo.DataSource
{
    /// <summary>
    /// A speed in km/h; converts to and from double.
    /// </summary>
    public struct SpeedKilometresPerHour
    {
        private readonly double value;
        public SpeedKilometresPerHour(double value) { this.value = value; }
        public static implicit operator double(SpeedKilometresPerHour speed) { return speed.value; }
        public static implicit operator SpeedKilometresPerHour(double value) { return new SpeedKilometresPerHour(value); }
    }

    /// <summary>
    /// A distance in metres; converts to and from double.
    /// </summary>
    public struct DistanceMetres
    {
        private readonly double value;
        public DistanceMetres(double value) { this.value = value; }
        public static implicit operator double(DistanceMetres distance) { return distance.value; }
        public static implicit operator DistanceMetres(double value) { return new DistanceMetres(value); }
    }

    /// <summary>
    /// A time in seconds; converts to and from double.
    /// </summary>
    public struct TimeSeconds
    {
        private readonly double value;
        public TimeSeconds(double value) { this.value = value; }
        public static implicit operator double(TimeSeconds time) { return time.value; }
        public static implicit operator TimeSeconds(double value) { return new TimeSeconds(value); }
    }

    /// <summary>
    /// A latitude in minutes of arc; converts to and from double.
    /// </summary>
    public struct LatitudeMinutes
    {
        private readonly double value;
        public LatitudeMinutes(double value) { this.value = value; }
        public static implicit operator double(LatitudeMinutes latitude) { return latitude.value; }
        public static implicit operator LatitudeMinutes(double value) { return new LatitudeMinutes(value); }
    }

    /// <summary>
    /// A longitude in minutes of arc; converts to and from double.
    /// </summary>
    public struct LongitudeMinutes
    {
        private readonly double value;
        public LongitudeMinutes(double value) { this.value = value; }
        public static implicit operator double(LongitudeMinutes longitude) { return longitude.value; }
        public static implicit operator LongitudeMinutes(double value) { return new LongitudeMinutes(value); }
    }

    /// <summary>
    /// A value at the current sample and at the one before it.
    /// </summary>
    public class DataNowAndThen
    {
        public double Now { get; private set; }
        public double Old { get; private set; }

        public DataNowAndThen(double now, double old)
        {
            Now = now;
            Old = old;
        }
    }
}
