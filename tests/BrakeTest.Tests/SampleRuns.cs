using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.PerformanceTests;

namespace BrakeTest.Tests
{
    /// <summary>
    /// Builds sample runs from a speed profile and feeds them to tests as the program does: each
    /// sample once to AddNewData, then to ProcessData of every test.
    /// </summary>
    static class SampleRuns
    {
        /// <summary>
        /// Samples at rateHz of the speed (km/h) that runs straight between the given (time, speed)
        /// points; a trigger at each of triggerTimes is reported by the next sample as one sample
        /// period ago.
        /// </summary>
        public static List<VBoxData> Run((double Time, double Kmh)[] profile, double[] triggerTimes = null, double rateHz = 10)
        {
            List<VBoxData> run = new List<VBoxData>();
            int count = (int)Math.Round(profile[profile.Length - 1].Time * rateHz);
            for (int i = 0; i <= count; i++)
            {
                double time = i / rateHz;
                int segment = 1;
                while (segment < profile.Length - 1 && profile[segment].Time < time)
                    segment++;
                var (t0, v0) = profile[segment - 1];
                var (t1, v1) = profile[segment];
                double speed = v0 + (v1 - v0) * (time - t0) / (t1 - t0);
                bool trigger = triggerTimes != null && Array.Exists(triggerTimes, t => Math.Abs(t + 1 / rateHz - time) < 1e-9);
                run.Add(new VBoxData
                {
                    SpeedKilometresPerHour = speed,
                    SampleRateHz = rateHz,
                    UtcTime = 1000 + time,
                    TriggerEventTimeSeconds = trigger ? 1 / rateHz : 0,
                });
            }
            return run;
        }

        /// <summary>
        /// Feeds the run through the tests and returns every result they raise.
        /// </summary>
        public static List<PerformanceTestResult> Feed(List<VBoxData> run, params PerformanceTest[] tests)
        {
            List<PerformanceTestResult> results = new List<PerformanceTestResult>();
            foreach (PerformanceTest test in tests)
                test.NewTestResult += (sender, e) => results.Add(e.Result);
            tests[0].ResetTestData();
            foreach (VBoxData sample in run)
            {
                PerformanceTest.AddNewData(sample, null);
                foreach (PerformanceTest test in tests)
                    test.ProcessData(sample);
            }
            return results;
        }

        /// <summary>
        /// Metres covered braking steadily from one speed to another at the given deceleration.
        /// </summary>
        public static double BrakingDistance(double fromKmh, double toKmh, double metresPerSecondSquared)
        {
            return (fromKmh * fromKmh - toKmh * toKmh) / (25.92 * metresPerSecondSquared);
        }
    }
}
