using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.PerformanceTests;

namespace BrakeTest
{
    /// <summary>
    /// The results of one run, one row of the results list.
    /// </summary>
    public class TestResults
    {
        public double TriggerSpeed_KMH { get; set; }
        public double TriggerDistance_M { get; set; }
        public double CorrectedDistance_M { get; set; }
        public double BrakeDistance_M { get; set; }
        public double AverageDeceleration_G { get; set; }
        public string AverageDeceleration_GString
        {
            get { return AverageDeceleration_G.ToString("0.00"); }
        }
        public double MFDD { get; set; }
        public double ClEndSpeed_KMH { get; set; }
        public double AverageSpeed_KMH { get; set; }
        public double CentreLineDeviation_M { get; set; }

        /// <summary>
        /// Fills the row from one test's result: the trigger test gives the trigger values, MFDD
        /// and deceleration, the decel test the brake distance (and MFDD and deceleration where no
        /// trigger test gave them), and the centreline test, which every run has and which ends
        /// last, completes the row (and gives the trigger speed where no trigger test did).
        /// Returns true when the row is complete.
        /// </summary>
        internal bool Fill(PerformanceTestResult result)
        {
            BrakeTriggerTestResult trigger = result as BrakeTriggerTestResult;
            DecelTestResult decel = result as DecelTestResult;
            CentrelineDeviationTestResult centreline = result as CentrelineDeviationTestResult;
            if (trigger != null)
            {
                TriggerSpeed_KMH = Maths.Round(trigger.StartSpeed_Kmh, 2);
                TriggerDistance_M = Maths.Round(trigger.Distance_m, 2);
                CorrectedDistance_M = Maths.Round(trigger.CorrectedDistance_m, 2);
                MFDD = trigger.MFDD;
                AverageDeceleration_G = AverageDeceleration(trigger);
            }
            if (decel != null)
            {
                BrakeDistance_M = Maths.Round(decel.Distance_m, 2);
                if (MFDD == 0)
                    MFDD = decel.MFDD;
                if (AverageDeceleration_G == 0)
                    AverageDeceleration_G = AverageDeceleration(decel);
            }
            if (centreline != null)
            {
                if (TriggerSpeed_KMH == 0)
                    TriggerSpeed_KMH = Maths.Round(centreline.StartSpeed_Kmh, 2);
                ClEndSpeed_KMH = Maths.Round(centreline.EndSpeed_Kmh, 2);
                AverageSpeed_KMH = Maths.Round(centreline.AverageSpeed_Kmh, 2);
                CentreLineDeviation_M = Maths.Round(centreline.CentrelineDeviation_m, 3);
            }
            return centreline != null;
        }

        /// <summary>
        /// The speed lost over the run's time, in g.
        /// </summary>
        private static double AverageDeceleration(PerformanceTestResult result)
        {
            double seconds = result.EndTime - result.StartTime;
            return seconds > 0 ? Maths.Round((result.StartSpeed_Kmh - result.EndSpeed_Kmh) * SpeedConstants.KilometresPerHourToMetresPerSecond / seconds / AccelerationConstants.GToMetresPerSecondSquared, 3) : 0;
        }
    }

    /// <summary>
    /// The rows of every run so far.
    /// </summary>
    public class Results : ObservableCollection<TestResults>
    {
        private TestResults run = new TestResults();

        /// <summary>
        /// Adds a test's result to the run's row, and the row to the list once it is complete.
        /// </summary>
        public void AddResult(PerformanceTestResult result)
        {
            if (run.Fill(result))
            {
                Add(run);
                run = new TestResults();
            }
        }
    }
}
