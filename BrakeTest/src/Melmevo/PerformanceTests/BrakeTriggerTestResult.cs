/*
 * Holds the result of one brake trigger test: the base speeds, times and trigger distance, plus
 * the corrected distance and the MFDD value.
 */
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
    public class BrakeTriggerTestResult : PerformanceTestResult
    {
        public double MFDD
        {
            get;
            protected set;
        }

        public DistanceMetres CorrectedDistance_m
        {
            get;
            set;
        }
        
        /// <summary>
        /// TriggerDistance_m is passed to the base as the test distance; only the last two values
        /// are stored here.
        /// </summary>
        internal BrakeTriggerTestResult(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, TimeSeconds StartTime, TimeSeconds EndTime,
            DistanceMetres TriggerDistance_m, DistanceMetres CorrectedDistance_m, double MFDD) :
            base(StartSpeed_Kmh, EndSpeed_Kmh, StartTime, EndTime, TriggerDistance_m)
        {
            this.CorrectedDistance_m = CorrectedDistance_m;
            this.MFDD = MFDD;
        }
    }
}
