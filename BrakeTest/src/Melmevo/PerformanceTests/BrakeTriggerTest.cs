/*
 * Runs a brake test that begins on a trigger event and ends when the end speed is reached. The
 * constructors set the shared test Conditions: the end speed, braking as the end acceleration
 * type, and either an automatic or a fixed start speed for distance correction. They also create
 * the MFDDData calculator that accumulates during a run. On each sample, DoTest looks for a
 * trigger start while no test is running, runs the base running logic and passes the sample to the
 * MFDD calculator. A running test resets when a new trigger appears more than 3 seconds after its
 * start. The result holds the start and end speeds and times, the measured distance, a
 * speed-squared corrected distance and the MFDD value.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.PerformanceTests
{
    public class BrakeTriggerTest : PerformanceTest
    {
        /// <summary>
        /// Created in SetupBrakeTriggerTest, cleared on each test start and given every sample in
        /// DoTest.
        /// </summary>
        private MFDDData mfdd;
        /// <summary>
        /// Passed to CheckForTriggerStart and also decides how SetTestStart derives the start
        /// speed.
        /// </summary>
        private bool interpolateTriggerSpeed;

        protected MFDDData MFDD
        {
            get { return mfdd; }
            private set { mfdd = value; }
        }

        public override System.Collections.ObjectModel.ObservableCollection<object> Results
        {
            get { return results; }
            protected set { results = value; }
        }

        /// <summary>
        /// Given to CheckForTriggerStart both when looking for a start and when checking for a
        /// reset.
        /// </summary>
        private SpeedKilometresPerHour MinimumTriggerSpeed_Kmh
        {
            get;
            set;
        }

        /// <summary>
        /// With auto correction, the corrected-distance start speed is later found by rounding the
        /// actual start speed to the nearest 10 in the display units.
        /// </summary>
        public BrakeTriggerTest(bool InterpolateTriggerSpeed,
            double MFDDStartValue, double MFDDEndValue,
            MFDDStartEndValueTypes StartEndValueType,
            SpeedKilometresPerHour MinimumTriggerSpeed_Kmh,
            SpeedKilometresPerHour EndSpeed_Kmh)
            : base()
        {
            Conditions.AutoCorrectDistanceStartSpeed = true;
            SetupBrakeTriggerTest(InterpolateTriggerSpeed, MFDDStartValue, MFDDEndValue, StartEndValueType, MinimumTriggerSpeed_Kmh, EndSpeed_Kmh);
        }

        /// <summary>
        /// With a fixed correction speed, every result's distance is scaled to
        /// CorrectedDistanceStartSpeed_Kmh.
        /// </summary>
        public BrakeTriggerTest(bool InterpolateTriggerSpeed, SpeedKilometresPerHour CorrectedDistanceStartSpeed_Kmh,
           double MFDDStartValue, double MFDDEndValue,
           MFDDStartEndValueTypes StartEndValueType,
           SpeedKilometresPerHour MinimumTriggerSpeed_Kmh,
           SpeedKilometresPerHour EndSpeed_Kmh)
            : base()
        {
            Conditions.AutoCorrectDistanceStartSpeed = false;
            Conditions.CorrectedDistanceStartSpeed_Kmh = CorrectedDistanceStartSpeed_Kmh;
            SetupBrakeTriggerTest(InterpolateTriggerSpeed, MFDDStartValue, MFDDEndValue, StartEndValueType, MinimumTriggerSpeed_Kmh, EndSpeed_Kmh);
        }

        private void SetupBrakeTriggerTest(bool InterpolateTriggerSpeed,
            double MFDDStartValue, double MFDDEndValue,
            MFDDStartEndValueTypes StartEndValueType,
            SpeedKilometresPerHour MinimumTriggerSpeed_Kmh,
            SpeedKilometresPerHour EndSpeed_Kmh)
        {
            Conditions.EndSpeed_Kmh = EndSpeed_Kmh;
            Conditions.EndAccelerationType = AccelerationTypes.Braking;
            this.interpolateTriggerSpeed = InterpolateTriggerSpeed;
            // A new MFDDData is created for each test object; its start and end values and their
            // type come straight from the constructor.
            MFDD = new MFDDData();
            MFDD.StartValue = MFDDStartValue;
            MFDD.EndValue = MFDDEndValue;
            MFDD.StartEndValueType = StartEndValueType;
            this.MinimumTriggerSpeed_Kmh = MinimumTriggerSpeed_Kmh;
        }

        protected override void DoTest()
        {
            // A trigger is looked for only while no test is running; when one starts, the MFDD
            // target speeds are taken from the start speed it found.
            if ((Status & TestStatus.Running) != TestStatus.Running &&
                CheckForTriggerStart(MinimumTriggerSpeed_Kmh, interpolateTriggerSpeed))
            {
                MFDD.SetTargetSpeeds(ActualStartSpeed_Kmh);
            }

            DoTestRunning();
            
                // MFDD receives the sample on every call, running or not, together with the
                // current and previous test distance.
                MFDD.ProcessData(Data, TestIndex, TestDistance, OldTestDistance);
            
        }

        /// <summary>
        /// While running, a trigger found more than 3 seconds after StartTime resets the test;
        /// triggers within those 3 seconds are ignored.
        /// </summary>
        protected override void CheckForReset()
        {
            if ((Status & TestStatus.Running) == TestStatus.Running)
            {
                if (Data[TestIndex].UtcTime - StartTime > 3)
                {
                    if (CheckForTriggerStart(MinimumTriggerSpeed_Kmh, interpolateTriggerSpeed))
                    {
                        Status = TestStatus.Reset;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the start back to the exact trigger moment, using whole sample periods plus a
        /// remaining fraction. For example, at sampleRate 100 (0.01 s) with a trigger time of 0.025
        /// s, the loop steps back two samples and leaves 0.005 s.
        /// </summary>
        private void SetTestStart()
        {
            Status = TestStatus.Started;
            // Use temporary test index as we don't want to shift an samples into the past.
            int newTestIndex = TestIndex;
            // At start of test we are TestIndex - 1 into the past, so set initial acceleration to
            // speed - offset to place the speed where it was at test start
            VBoxType type = Data[TestIndex].VBoxType;
            // Only the trigger VBox types supply a trigger event time; any other type resets the
            // test data.
            if ((type == VBoxType.Trigger) || (type == VBoxType.VBoxTriggerPro))
            {
                double offset = Data[TestIndex].TriggerEventTimeSeconds;
                while (offset >= 1 / sampleRate)
                {
                    offset -= 1 / sampleRate;
                    newTestIndex--;
                }
                // Distance covered during the leftover fraction, taken at the current sample's
                // speed converted to m/s.
                double distOffset = offset * (SpeedConstants.KilometresPerHourToMetresPerSecond * Data[TestIndex].SpeedKilometresPerHour);
                // Update the start time
                StartTime = Data[newTestIndex].UtcTime - offset;
                // Integrates distance over each sample interval from the shifted start up to the
                // current sample, counting each one.
                for (int sample = newTestIndex; sample < TestIndex; sample++)
                {
                    TestDistance = Calculate.Distance(TestDistance, new DataNowAndThen(Data[sample + 1].SpeedKilometresPerHour, Data[sample].SpeedKilometresPerHour), 1 / sampleRate);
                    SampleCount++;
                }
                TestDistance += distOffset;
                if (interpolateTriggerSpeed)
                {
                    // Interpolates the speed at StartTime between the samples at newTestIndex - 1
                    // and newTestIndex, so that earlier sample must exist.
                    ActualStartSpeed_Kmh = Melmevo.Core.Maths.FindExactValue(Data[newTestIndex].UtcTime, Data[newTestIndex - 1].UtcTime, this.StartTime, Data[newTestIndex].SpeedKilometresPerHour, Data[newTestIndex - 1].SpeedKilometresPerHour);
                }
                else
                {
                    ActualStartSpeed_Kmh = Data[newTestIndex].SpeedKilometresPerHour;
                }
                MFDD.SetTargetSpeeds(ActualStartSpeed_Kmh);
            }
            else
            {
                ResetTestData();
            }
        }

        /// <summary>
        /// The MFDD state is cleared alongside the base test state so no values carry over between
        /// runs.
        /// </summary>
        protected override void ResetOnTestStart()
        {
            MFDD.Reset();
            base.ResetOnTestStart();
        }         

        /// <summary>
        /// The end of a test depends only on the end-speed check.
        /// </summary>
        protected override bool CheckForEndOfTest()
        {
            return CheckForEndSpeed();
        }

        protected override void GenerateTestResult()
        {
            CalculateCorrectedDistance();
            MFDD.CalculateResult();
            // The end speed and end time are taken from the current sample; the raw test distance
            // and the corrected distance are stored side by side.
            Results.Add(new BrakeTriggerTestResult(ActualStartSpeed_Kmh, Data[TestIndex].SpeedKilometresPerHour, StartTime, Data[TestIndex].UtcTime, TestDistance, CalculateCorrectedDistance(), MFDD.Result));
        }

        /// <summary>
        /// Scales the measured distance by (corrected speed / actual speed)². It returns 0 when no
        /// correction is configured or either speed is not positive.
        /// </summary>
        private DistanceMetres CalculateCorrectedDistance()
        {
            DistanceMetres correctedDistance_m = 0;
            double correctedStartSpeed_kmh;
            if (Conditions.AutoCorrectDistanceStartSpeed || Conditions.CorrectedDistanceStartSpeed_Kmh != null)
            {
                correctedStartSpeed_kmh = 0;
                if (Conditions.AutoCorrectDistanceStartSpeed)
                {
                    double speedMult = 1d;
                    switch (FormatOptions.Instance.Speed.Units)
                    {
                        case SpeedUnit.FeetPerSecond:
                            speedMult = SpeedConstants.KilometresPerHourToFeetPerSecond;
                            break;
                        case SpeedUnit.KnotsPerHour:
                            speedMult = SpeedConstants.KilometresPerHourToKnots;
                            break;
                        case SpeedUnit.MilesPerHour:
                            speedMult = SpeedConstants.KilometresPerHourToMilesPerHour;
                            break;
                        case SpeedUnit.MetresPerSecond:
                            speedMult = SpeedConstants.KilometresPerHourToMetresPerSecond;
                            break;
                        default:
                            speedMult = 1;
                            break;
                    }
                    // Rounds to the nearest 10 in display units: in kph, 87.3 truncates to 80, the
                    // remainder 7.3 is at least 5, so the result is 90. Dividing by speedMult then
                    // converts it back to kph.
                    correctedStartSpeed_kmh = (int)((ActualStartSpeed_Kmh * speedMult) / 10) * 10;
                    correctedStartSpeed_kmh = ((ActualStartSpeed_Kmh * speedMult) % 10) >= 5 ? correctedStartSpeed_kmh + 10 : correctedStartSpeed_kmh;
                    correctedStartSpeed_kmh /= speedMult;
                }
                else
                    correctedStartSpeed_kmh = Conditions.CorrectedDistanceStartSpeed_Kmh.Value;
                // Guards the squared-ratio division; for example, a 90 km/h correction of an 87.3
                // km/h run multiplies the distance by 8100 / 7621.29, about 1.063.
                if ((correctedStartSpeed_kmh > 0) && (ActualStartSpeed_Kmh > 0))
                    correctedDistance_m = TestDistance * (Math.Pow(correctedStartSpeed_kmh, 2) / Math.Pow(ActualStartSpeed_Kmh, 2));
            }
            return correctedDistance_m;
        }
    }
}
