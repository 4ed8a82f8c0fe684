/*
 * Holds one finished deceleration run: speeds, times and distance in the base result, plus the
 * MFDD figure.
 */
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
    public class DecelTestResult : PerformanceTestResult
    {
        /// <summary>
        /// Set from MFDD.Result by DecelTest when a run ends.
        /// </summary>
        public double MFDD { get; protected set; }

        internal DecelTestResult(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, TimeSeconds StartTime, TimeSeconds EndTime, DistanceMetres Distance_m, double MFDD)
            :base(StartSpeed_Kmh, EndSpeed_Kmh, StartTime, EndTime, Distance_m)
        {
            this.MFDD = MFDD;
        }
    }
}
