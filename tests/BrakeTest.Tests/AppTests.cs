/*
 * Checks how Results turns test results into table rows and how SmoothedData averages readings. In
 * the first test a braking run goes through a brake trigger test and a decel test into Results,
 * which holds their results back until a centreline result arrives and completes one row. A later
 * centreline result makes a row on its own. The second test follows the smoothing arithmetic
 * across changes to SmoothedValue.
 */
using System.Collections.Generic;
using Melmevo.PerformanceTests;
using Xunit;
using static BrakeTest.Tests.SampleRuns;

namespace BrakeTest.Tests
{
    public class AppTests
    {
        [Fact]
        public void EachRunBecomesOneRowCompletedByTheCentrelineResult()
        {
            // 100 km/h braked to a stop in 3.5 s from a trigger at 3 s.
            var stop = new (double, double)[] { (0, 100), (3, 100), (6.5, 0), (9, 0) };
            // MFDD is measured between 80 % and 10 % of the trigger speed.
            BrakeTriggerTest trigger = new BrakeTriggerTest(true, 80, 10, PerformanceTest.MFDDStartEndValueTypes.Percent, 20, 0);
            // Runs from 80 km/h down to 0 km/h, so the row's brake distance below is the braking
            // distance from 80 km/h.
            DecelTest decel = new DecelTest(80, 0, 80, 10, PerformanceTest.MFDDStartEndValueTypes.Percent);
            Results rows = new Results();

            foreach (PerformanceTestResult result in Feed(Run(stop, new[] { 3.0 }), trigger, decel))
                rows.AddResult(result);
            // Both results are held back, so there is no row yet.
            Assert.Empty(rows);
            // Of these arguments, 0.25 becomes the row's centreline deviation and 50 its average
            // speed. The start speed of 99 is not used.
            rows.AddResult(new CentrelineDeviationTestResult(99, 0, 1003, 1006.5, 48.6, 0.25, 48.6, 90, CentrelineDeviationTest.ResultTypes.OK, 50, new List<LineResult>(), new List<double>(), new List<double>()));

            TestResults row = Assert.Single(rows);
            // 100 / 3.6 / 3.5 ≈ 7.94 m/s², which gives a trigger distance of 10000 / (25.92 ×
            // 7.94) ≈ 48.6 m. This matches the distance passed to the centreline result.
            double deceleration = 100 / 3.6 / 3.5;
            Assert.Equal(100, row.TriggerSpeed_KMH, 2);
            Assert.Equal(BrakingDistance(100, 0, deceleration), row.TriggerDistance_M, 2);
            // 6400 / 205.7 ≈ 31.1 m; the 0.05 m tolerance covers the 0.1 s sampling.
            Assert.Equal(BrakingDistance(80, 0, deceleration), row.BrakeDistance_M, 0.05);
            // Converted to g by standard gravity: 7.94 / 9.80665 ≈ 0.81.
            Assert.Equal(deceleration / 9.80665, row.AverageDeceleration_G, 3);
            Assert.Equal(deceleration, row.MFDD, 2);
            Assert.Equal(0.25, row.CentreLineDeviation_M, 3);
            Assert.Equal(50, row.AverageSpeed_KMH, 2);

            // The trigger test's speed wins over the centreline start speed above. In
            // CentrelineDeviation mode the centreline result alone makes the row and gives it the
            // trigger speed.
            rows.AddResult(new CentrelineDeviationTestResult(72, 72, 1020, 1025, 100, 0.1, 100, 90, CentrelineDeviationTest.ResultTypes.OK, 72, new List<LineResult>(), new List<double>(), new List<double>()));
            Assert.Equal(2, rows.Count);
            Assert.Equal(72, rows[1].TriggerSpeed_KMH, 2);
        }

        [Fact]
        public void SmoothingKeepsItsTotalUntilTheSmoothedValueChanges()
        {
            SmoothedData smoothed = new SmoothedData { smoothBy = 4, SmoothedValue = 4 };

            Assert.Equal(2, smoothed.GetSmoothedValue(8));
            Assert.Equal(3.5, smoothed.GetSmoothedValue(8));
            smoothed.SmoothedValue = 4;
            Assert.Equal(4.625, smoothed.GetSmoothedValue(8));
            smoothed.SmoothedValue = 3;
            Assert.Equal(2, smoothed.GetSmoothedValue(8));
        }
    }
}
