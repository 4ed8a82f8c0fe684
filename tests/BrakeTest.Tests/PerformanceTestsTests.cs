/*
 * Runs synthetic speed profiles from SampleRuns through the brake trigger, decel and centreline
 * tests. Expected values come from the closed-form braking distance (v₁² − v₂²) / (25.92 × a). The
 * tests also cover restarting on a new trigger, the start and end speed rules, MFDD targets as
 * percent or fixed speeds, rounding of the corrected-distance speed to the display unit, and
 * adopting a new sample rate. The constructor sets the display unit back to km/h on the shared
 * FormatOptions instance, because one theory switches it to mph.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.PerformanceTests;
using Xunit;
using static BrakeTest.Tests.SampleRuns;
using static Melmevo.PerformanceTests.PerformanceTest;

namespace BrakeTest.Tests
{
    public class PerformanceTestsTests
    {
        // 97 km/h braked steadily to a stop in 3.5 s from a trigger at 3 s.
        const double Deceleration = 97 / 3.6 / 3.5;
        /// <summary>
        /// The 10 Hz sample at 3.1 s reports the trigger at 3 s.
        /// </summary>
        static readonly (double, double)[] StopFrom97 = { (0, 97), (3, 97), (6.5, 0), (9, 0) };

        public PerformanceTestsTests()
        {
            FormatOptions.Instance.Speed.Units = SpeedUnit.KilometresPerHour;
        }

        static BrakeTriggerTest TriggerTest(MFDDStartEndValueTypes type = MFDDStartEndValueTypes.Percent, double mfddStart = 80, double mfddEnd = 10)
        {
            return new BrakeTriggerTest(true, mfddStart, mfddEnd, type, 20, 0);
        }

        [Fact]
        public void BrakeTriggerTestGivesTriggerDistanceCorrectedDistanceAndMFDD()
        {
            List<PerformanceTestResult> results = Feed(Run(StopFrom97, new[] { 3.0 }), TriggerTest());

            BrakeTriggerTestResult result = Assert.IsType<BrakeTriggerTestResult>(Assert.Single(results));
            // 97 / 3.6 / 3.5 ≈ 7.70 m/s², so the distance is 9409 / 199.5 ≈ 47.2 m.
            double distance = BrakingDistance(97, 0, Deceleration);
            Assert.Equal(97, result.StartSpeed_Kmh, 3);
            Assert.Equal(distance, result.Distance_m, 3);
            // Scaled to 100 km/h by the square of the speed: 47.2 × 10000 / 9409 ≈ 50.1 m.
            Assert.Equal(distance * 100 * 100 / (97 * 97), result.CorrectedDistance_m, 3);
            Assert.Equal(Deceleration, result.MFDD, 2);
        }

        [Fact]
        public void DecelTestGivesTheDistanceAndMFDDFromStartToEndSpeed()
        {
            // MFDD from 80 % to 30 % of the start speed: 64 to 24 km/h.
            DecelTest test = new DecelTest(80, 20, 80, 30, MFDDStartEndValueTypes.Percent);

            DecelTestResult result = Assert.IsType<DecelTestResult>(Assert.Single(Feed(Run(StopFrom97), test)));

            // The 0.05 m tolerance covers where the 0.1 s samples fall around 80 and 20 km/h.
            Assert.Equal(BrakingDistance(80, 20, Deceleration), result.Distance_m, 0.05);
            Assert.Equal(Deceleration, result.MFDD, 2);
        }

        [Fact]
        public void ANewTriggerRestartsARunningTestOnlyMoreThanThreeSecondsIn()
        {
            // A long stop from 100 km/h in 8 s, triggered at 3 s and again at 5 s and 7 s.
            var longStop = new (double, double)[] { (0, 100), (3, 100), (11, 0), (13, 0) };

            // At 5 s the speed is 75 km/h, 2 s in, and that trigger is ignored. At 7 s it is 50
            // km/h, 4 s in, and the test restarts there.
            BrakeTriggerTestResult result = (BrakeTriggerTestResult)Assert.Single(Feed(Run(longStop, new[] { 3.0, 5.0, 7.0 }), TriggerTest()));

            Assert.Equal(50, result.StartSpeed_Kmh, 3);
            // 100 / 3.6 / 8 ≈ 3.47 m/s², so the distance is 2500 / 90 ≈ 27.8 m.
            Assert.Equal(BrakingDistance(50, 0, 100 / 3.6 / 8), result.Distance_m, 3);
        }

        [Fact]
        public void CrossingTheStartSpeedWhileAcceleratingStartsNoDecelTest()
        {
            DecelTest test = new DecelTest(80, 20, 80, 10, MFDDStartEndValueTypes.Percent);

            // The speed rises through 80 km/h on its way from 50 to 100, and no test is started.
            Assert.Empty(Feed(Run(new (double, double)[] { (0, 50), (4, 100), (7, 100) }), test));
            Assert.NotEqual(TestStatus.Running, test.Status);
        }

        [Fact]
        public void AnEndSpeedOfZeroEndsAtTheMinimumSpeed()
        {
            DecelTest test = new DecelTest(80, 0, 80, 10, MFDDStartEndValueTypes.Percent);
            // Braking to a creep of 0.3 km/h that never reads zero.
            var creep = new (double, double)[] { (0, 97), (3, 97), (6.5, 0.3), (9, 0.3) };

            PerformanceTestResult result = Assert.Single(Feed(Run(creep), test));

            // Sample times are 1000 + t, so the test ends at 6.5 s, when the speed settles at the
            // creep.
            Assert.Equal(1000 + 6.5, result.EndTime, 3);
        }

        [Fact]
        public void MFDDTargetsArePercentOfTheStartSpeedOrFixedSpeeds()
        {
            // Gentle braking from 90 to 76 km/h, then hard braking to a stop.
            const double gentle = 14 / 3.6 / 2, hard = 76 / 3.6 / 3;
            var twoStage = new (double, double)[] { (0, 90), (3, 90), (5, 76), (8, 0), (10, 0) };

            var percent = (BrakeTriggerTestResult)Assert.Single(Feed(Run(twoStage, new[] { 3.0 }), TriggerTest()));
            var speeds = (BrakeTriggerTestResult)Assert.Single(Feed(Run(twoStage, new[] { 3.0 }), TriggerTest(MFDDStartEndValueTypes.Speed)));

            // 80 % and 10 % of 90 km/h are 72 and 9 km/h, both in the hard stage.
            Assert.Equal(hard, percent.MFDD, 2);
            // 624 / 50.4 ≈ 12.4 m in the gentle stage plus 5676 / 182.4 ≈ 31.1 m in the hard one,
            // about 43.5 m in all. The MFDD is 6300 / (25.92 × 43.5) ≈ 5.6, which lies between the
            // two rates.
            double distance80To10 = BrakingDistance(80, 76, gentle) + BrakingDistance(76, 10, hard);
            Assert.Equal((80 * 80 - 10 * 10) / (25.92 * distance80To10), speeds.MFDD, 2);
        }

        [Theory]
        [InlineData(100, 60)]
        [InlineData(105, 70)]
        public void TheCorrectedDistanceStartSpeedIsRoundedToTheNearestTenInTheUnitsShown(double startKmh, double correctedMph)
        {
            // 100 km/h ≈ 62.1 mph rounds to 60, and 105 km/h ≈ 65.2 mph rounds to 70. The result
            // is converted back to km/h below.
            FormatOptions.Instance.Speed.Units = SpeedUnit.MilesPerHour;
            var stop = new (double, double)[] { (0, startKmh), (3, startKmh), (6.5, 0), (9, 0) };

            var result = (BrakeTriggerTestResult)Assert.Single(Feed(Run(stop, new[] { 3.0 }), TriggerTest()));

            double correctedKmh = correctedMph * 1.609344;
            Assert.Equal(result.Distance_m * correctedKmh * correctedKmh / (startKmh * startKmh), result.CorrectedDistance_m, 3);
        }

        [Fact]
        public void ACentrelineRunMeasuresAlongAndAcrossTheCentreLineFromItsTrigger()
        {
            // A steady 36 km/h on 90°, turned to 100° on the sample the trigger falls on. The feed
            // stops there: the run's end check reads the application's settings.
            List<VBoxData> run = Run(new (double, double)[] { (0, 36), (4.1, 36) }, new[] { 3.0 });
            // Only the sample that reports the trigger, at 3.1 s, has heading 100.
            run.ForEach(sample => sample.Heading = sample.TriggerEventTimeSeconds > 0 ? 100 : 90);
            CentrelineDeviationTest test = new CentrelineDeviationTest(1, 5, 5, TestTypes.Trigger, 0, 20);

            Assert.Empty(Feed(run, test));

            // 36 km/h is 10 m/s, so one 0.1 s sample covers 1 m. That 1 m, split along and across
            // the centre line, gives the unscaled cos and sin.
            double offset = (test.CentreLine - 100) * System.Math.PI / 180;
            Assert.Equal(System.Math.Cos(offset), test.CentreLineDistance, 6);
            Assert.Equal(System.Math.Sin(offset), test.CentreLineDeviation, 6);
        }

        /// <summary>
        /// Reads the sample rate that the shared buffer is sized by.
        /// </summary>
        class RateProbe : DecelTest
        {
            public RateProbe() : base(80, 20, 80, 10, MFDDStartEndValueTypes.Percent) { }
            public static double SampleRate
            {
                // Exposes the static sample rate of the base class so the test can read it.
                get { return sampleRate; }
            }
        }

        [Fact]
        public void ANewSampleRateIsTakenOnlyAfterTwoEqualReadings()
        {
            // The 10 Hz run sets the shared rate to 10.
            Feed(Run(StopFrom97), new RateProbe());
            Assert.Equal(10, RateProbe.SampleRate);

            // A single 20 Hz reading is not adopted; the second equal reading is.
            PerformanceTest.AddNewData(new VBoxData { SampleRateHz = 20 }, null);
            Assert.Equal(10, RateProbe.SampleRate);
            PerformanceTest.AddNewData(new VBoxData { SampleRateHz = 20 }, null);
            Assert.Equal(20, RateProbe.SampleRate);
        }
    }
}
