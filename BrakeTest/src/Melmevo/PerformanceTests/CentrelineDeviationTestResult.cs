/*
 * Holds the outcome of one centreline deviation run. On top of the base speeds, times and
 * distance, it stores the final deviation, the distance along the centre line, the heading, the
 * average speed and the result type. It also keeps the per-sample series and the per-line series.
 */
using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
    public class CentrelineDeviationTestResult : PerformanceTestResult
    {
        internal CentrelineDeviationTestResult(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, TimeSeconds StartTime, TimeSeconds EndTime, DistanceMetres Distance_m, DistanceMetres CentrelineDeviation_m, DistanceMetres CentrelineDistance_m, double centreLineHeading, CentrelineDeviationTest.ResultTypes ResultType, SpeedKilometresPerHour averageSpeed_Kmh, List<LineResult> lineResults, List<double> centrelineDistance, List<double> centrelineDeviation)
            : base(StartSpeed_Kmh, EndSpeed_Kmh, StartTime, EndTime, Distance_m)
        {
            this.CentrelineDeviation_m = CentrelineDeviation_m;
            this.CentreLineDistance_m = CentrelineDistance_m;
            // The heading is stored rounded to two decimal places.
            this.CentreLineHeading = Melmevo.Core.Maths.Round(centreLineHeading, 2u);
            this.AverageSpeed_Kmh = averageSpeed_Kmh;
            this.ResultType = ResultType;
            // Line results are kept by reference, since the test replaces its list at the next
            // start; the per-sample lists are copied because the test clears them instead.
            this.LineResults = lineResults;
            this.CentrelineDeviation = new List<double>(centrelineDeviation);
            this.CentrelineDistance = new List<double>(centrelineDistance);
        }

        public DistanceMetres CentrelineDeviation_m { get; protected set; }

        public DistanceMetres CentreLineDistance_m { get; protected set; }

        public CentrelineDeviationTest.ResultTypes ResultType { get; protected set; }

        public double CentreLineHeading { get; protected set; }

        public List<LineResult> LineResults { get; protected set; }

        /// <summary>
        /// Holds the already averaged speed; unlike the other properties, its setter is public.
        /// </summary>
        public SpeedKilometresPerHour AverageSpeed_Kmh { get; set; }

        public List<double> CentrelineDeviation { get; protected set; }

        public List<double> CentrelineDistance { get; protected set; }
    }
}
