/*
 * Runs a braking test from a start speed down to an end speed, while an MFDDData object collects
 * samples and finally yields an MFDD figure. Each sample goes through DoTest. Before the run is
 * running, a detected start speed fixes the MFDD target speeds. Then the shared running step
 * advances, and the MFDD data gets the current index and distances. CheckForEndSpeed ends the run,
 * and GenerateTestResult stores a DecelTestResult. CheckForReset restarts the run when speed is
 * back above the start speed.
 */
using System.Collections.ObjectModel;
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
    public class DecelTest : PerformanceTest
    {
        #region Private Data

        private MFDDData mfdd;

        #endregion

        #region Public Properties

        public override ObservableCollection<object> Results
        {
            get
            {
                return results;
            }
            protected set
            {
                results = value;
            }
        }

        protected MFDDData MFDD
        {
            get
            {
                return mfdd;
            }
            private set
            {
                mfdd = value;
            }
        }
        #endregion

        #region Public Functions

        public DecelTest(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, SpeedKilometresPerHour CorrectedDistanceStartSpeed_Kmh, double MFDDStartValue, double MFDDEndValue, MFDDStartEndValueTypes MFDDStartEndValueType) 
        {
            // The distance correction uses the speed the caller gives instead of choosing one
            // automatically.
            Conditions.AutoCorrectDistanceStartSpeed = false;
            Conditions.CorrectedDistanceStartSpeed_Kmh = CorrectedDistanceStartSpeed_Kmh;
            SetupDecelTest(MFDDStartValue, MFDDEndValue, MFDDStartEndValueType, StartSpeed_Kmh, EndSpeed_Kmh);
        }

        public DecelTest(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, double MFDDStartValue, double MFDDEndValue, MFDDStartEndValueTypes MFDDStartEndValueType) 
        {
            // No correction speed is given, so it is left to be chosen automatically.
            Conditions.AutoCorrectDistanceStartSpeed = true;
            SetupDecelTest(MFDDStartValue, MFDDEndValue, MFDDStartEndValueType, StartSpeed_Kmh, EndSpeed_Kmh);
        }

        private void SetupDecelTest(double MFDDStartValue, double MFDDEndValue, MFDDStartEndValueTypes MFDDStartEndValueType, SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh)
        {
            // Both constructors come through here, so each test gets its own fresh MFDDData.
            MFDD = new MFDDData();
            MFDD.StartValue = MFDDStartValue;
            MFDD.EndValue = MFDDEndValue;
            MFDD.StartEndValueType = MFDDStartEndValueType;

            Conditions.StartSpeed_Kmh = StartSpeed_Kmh;
            Conditions.StartAccelerationType = AccelerationTypes.Braking;
            Conditions.EndSpeed_Kmh = EndSpeed_Kmh;
        }

        #endregion

        #region Protected Functions

        protected override void DoTest()
        {
            if (Status != TestStatus.Running && CheckForStartSpeed())
            {
                // Target speeds come from the measured start speed, not the nominal one.
                MFDD.SetTargetSpeeds(ActualStartSpeed_Kmh);
            }
            DoTestRunning();
            // This runs on every sample after the running step, so MFDD sees the updated index and
            // distances.
            MFDD.ProcessData(Data, TestIndex, TestDistance, OldTestDistance);
        }

        protected override void CheckForReset()
        {
            // Both the current sample and the one two back (sample 0 while the index is below 2)
            // must reach the start speed, so one reading can't restart the run; for example, index
            // 5 checks samples 5 and 3.
            if (Status == TestStatus.Running && 
                Data[TestIndex].SpeedKilometresPerHour >= Conditions.StartSpeed_Kmh &&
                Data[TestIndex > 1 ? TestIndex - 2 : 0].SpeedKilometresPerHour >= Conditions.StartSpeed_Kmh)
            {
                Status = TestStatus.Reset; //new test starting
            }
        }

        protected override void ResetOnTestStart()
        {
            // MFDD is cleared before the base reset so samples from an earlier run aren't carried
            // into the new one.
            MFDD.Reset();
            base.ResetOnTestStart();
        }

        protected override bool CheckForEndOfTest()
        {
            return CheckForEndSpeed();
        }

        protected override void GenerateTestResult()
        {
            //calculate results
            MFDD.CalculateResult();
            //create the Test result and add to colection
            Results.Add(new DecelTestResult(Conditions.StartSpeed_Kmh.Value, Conditions.EndSpeed_Kmh.Value, StartTime, EndTime, TestDistance, MFDD.Result));
        }

        #endregion
    }
}
