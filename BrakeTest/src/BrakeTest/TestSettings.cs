using System;
using System.Collections.Generic;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.PerformanceTests;

namespace BrakeTest
{
    /// <summary>
    /// The stored test settings, and the tests made from them that the samples go to.
    /// </summary>
    public class TestSettings
    {
        public double StartSpeed_Kmh { get; set; } = 100;
        public double EndSpeed_Kmh { get; set; }
        public double MinimumTriggerSpeed_Kmh { get; set; } = 20;
        /// <summary>
        /// 0 corrects the distance to the trigger speed rounded to the nearest 10 in the units
        /// shown.
        /// </summary>
        public double CorrectedDistanceStartSpeed_Kmh { get; set; }
        public double MFDDStartPercent { get; set; } = 80;
        public double MFDDEndPercent { get; set; } = 10;
        public double MFDDStartSpeed_Kmh { get; set; } = 80;
        public double MFDDEndSpeed_Kmh { get; set; } = 10;
        public PerformanceTest.MFDDStartEndValueTypes MFDDStartEndValueType { get; set; }
        public bool InterpolateTriggerSpeed { get; set; } = true;
        public uint SpeedSmoothing { get; set; }
        public uint LatAccSmoothing { get; set; }
        public uint LongAccSmoothing { get; set; }

        private readonly CentrelineDeviationSettings centrelineDeviation = new CentrelineDeviationSettings();
        public CentrelineDeviationSettings CentrelineDeviation
        {
            get { return centrelineDeviation; }
        }

        private List<PerformanceTest> tests = new List<PerformanceTest>();
        /// <summary>
        /// The tests each sample goes to; replaced whole by CreateTest.
        /// </summary>
        public List<PerformanceTest> Tests
        {
            get { return tests; }
        }

        /// <summary>
        /// Makes the tests for the mode: in BrakeTest mode a BrakeTriggerTest for the hardware
        /// trigger, a DecelTest for the software (speed) trigger and a centreline test with the
        /// same start choices and the end speed; in CentrelineDeviation mode the centreline test
        /// alone. Each result goes to TheResults on the UI thread.
        /// </summary>
        public void CreateTest()
        {
            List<PerformanceTest> newTests = new List<PerformanceTest>();
            bool percent = MFDDStartEndValueType == PerformanceTest.MFDDStartEndValueTypes.Percent;
            double mfddStart = percent ? MFDDStartPercent : MFDDStartSpeed_Kmh;
            double mfddEnd = percent ? MFDDEndPercent : MFDDEndSpeed_Kmh;
            if (((ApplicationSettings)Application.Current.Resources["AppSettings"]).Mode == Mode.BrakeTest)
            {
                List<SpeedKilometresPerHour> speeds = new List<SpeedKilometresPerHour> { EndSpeed_Kmh };
                if (CentrelineDeviation.UseHardwareTrigger)
                {
                    newTests.Add(CorrectedDistanceStartSpeed_Kmh > 0
                        ? new BrakeTriggerTest(InterpolateTriggerSpeed, CorrectedDistanceStartSpeed_Kmh, mfddStart, mfddEnd, MFDDStartEndValueType, MinimumTriggerSpeed_Kmh, EndSpeed_Kmh)
                        : new BrakeTriggerTest(InterpolateTriggerSpeed, mfddStart, mfddEnd, MFDDStartEndValueType, MinimumTriggerSpeed_Kmh, EndSpeed_Kmh));
                    speeds.Add(MinimumTriggerSpeed_Kmh);
                }
                if (CentrelineDeviation.UseSoftwareTrigger)
                {
                    newTests.Add(new DecelTest(StartSpeed_Kmh, EndSpeed_Kmh, mfddStart, mfddEnd, MFDDStartEndValueType));
                    speeds.Add(StartSpeed_Kmh);
                }
                newTests.Add(new CentrelineDeviationTest(CentrelineDeviation, speeds.ToArray()));
            }
            else
            {
                newTests.Add(new CentrelineDeviationTest(CentrelineDeviation, MinimumTriggerSpeed_Kmh));
            }
            Results results = (Results)Application.Current.Resources["TheResults"];
            foreach (PerformanceTest test in newTests)
            {
                test.NewTestResult += (sender, e) => Application.Current.Dispatcher.BeginInvoke(new Action(() => results.AddResult(e.Result)));
            }
            // The sample buffer is shared by every test, so the new tests start from an empty one;
            // the lock keeps a sample from being processed meanwhile.
            lock (this)
            {
                newTests[0].ResetTestData();
                tests = newTests;
            }
        }
    }
}
