/*
 * Measures how far a vehicle drifts sideways from a straight reference heading during a test run.
 * Each sample passes through DoTest, which keeps a rolling window of the last FullPeriodDuration ×
 * sampleRate samples and their running distance. When the test starts, SetTestStart turns that
 * window into a centre-line heading using a distance-weighted average heading and a
 * standard-deviation check. While the test runs, CalcCLDistanceAndDeviation adds up lateral and
 * along-line movement relative to that heading, and CheckForLineCondition records the deviation at
 * fixed distance intervals. GenerateTestResult packages the totals and the per-sample lists.
 * Start, end and reset rules depend on the application mode and on the chosen trigger, speed, line
 * or distance conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
    public class CentrelineDeviationTest : PerformanceTest
    {
        private SplitPoint _startLine;
        private SplitPoint _finishLine;
        private double _gateWidth;
        private double _endDistance;
        private double _lineDistance;
        /// <summary>
        /// Distance at which the next line result is due; it is set to one interval at test start
        /// and advanced by _lineDistance after each recorded result.
        /// </summary>
        private double _nextLineDistance;
        /// <summary>
        /// Set only when the constructor used a start or finish line; otherwise it stays null, so
        /// DoTest skips the virtual gate calculation.
        /// </summary>
        private List<SplitPoint> _splits;
        private bool _useLineCondition;
        private int centrelineChannel = -1;
        /// <summary>
        /// Replaced with a new list on each test start rather than cleared, so a result built from
        /// an earlier run keeps its own entries.
        /// </summary>
        private List<LineResult> _lineResults = new List<LineResult>();
        /// <summary>
        /// Parallel per-sample lists of lateral deviation and test distance. Both begin with a 0
        /// entry at test start and are cleared on the next start, which is why the result copies
        /// them.
        /// </summary>
        private List<double> _centrelineDeviation = new List<double>();
        private List<double> _centrelineDistance = new List<double>();

        public CentrelineDeviationTest(CentrelineDeviationSettings settings, params SpeedKilometresPerHour[] SpeedValues)
        {
            TestTypes StartConditions = TestTypes.None;
            TestTypes endConditions = TestTypes.None;
            FullPeriodDuration = settings.FullPeriodDuration;
            FullPeriodStdDevMax = settings.FullPeriodStdDevMax;
            StdDevWarningThreshold = settings.StdDevWarningThreshold;
            List<SplitPoint> splits = new List<SplitPoint>();
            // BrakeTest mode ignores the settings' start and finish lines. It starts by hardware or
            // software trigger only and ends on end speed, as CheckForEndOfTest does.
            if (((BrakeTest.ApplicationSettings)Application.Current.Resources["AppSettings"]).Mode == BrakeTest.Mode.BrakeTest)
            {
                // The hardware trigger maps to Trigger and the software trigger to Speed; with
                // both set, the setup needs exactly three speed values or the start condition
                // drops to None.
                if (settings.UseHardwareTrigger)
                {
                    StartConditions |= TestTypes.Trigger;
                }
                if (settings.UseSoftwareTrigger)
                {
                    StartConditions |= TestTypes.Speed;
                }
                SetupCentreLineDeviationTest(StartConditions, SpeedValues);
                return;
            }
            // Outside BrakeTest mode a start line wins. Otherwise the start falls back to the
            // trigger.
            if ((settings.StartCondition & TestTypes.StartLine) == TestTypes.StartLine)
            {
                StartConditions = TestTypes.StartLine;
                _startLine = settings.StartLine;
                _gateWidth = settings.GateWidthMetres;
                splits.Add(_startLine);
            }
            else
            {
                StartConditions = TestTypes.Trigger;
            }
            // The finish line is added after the start line, so _splits holds them in that order.
            if ((settings.EndCondition & TestTypes.FinishLine) == TestTypes.FinishLine)
            {
                endConditions = TestTypes.FinishLine;
                _finishLine = settings.FinishLine;
                _gateWidth = settings.GateWidthMetres;
                splits.Add(_finishLine);
            }
            else
            {
                endConditions = TestTypes.Distance;
                _endDistance = settings.EndDistanceMetres;
            }
            if (settings.UseLineCondition)
            {
                // Line results are recorded only when this is set; the first one is due one
                // LineConditionMetres interval after the start.
                _useLineCondition = settings.UseLineCondition;
                _lineDistance = settings.LineConditionMetres;
            }
            SetupCentreLineDeviationTest(StartConditions, endConditions, SpeedValues);
            // _splits is left null when neither line is configured.
            if (splits.Count > 0)
            {
                _splits = new List<SplitPoint>(splits);
            }
        }

        /// <summary>
        /// Sets the start conditions directly, without the mode or line settings; no end condition
        /// is set on this path.
        /// </summary>
        public CentrelineDeviationTest(TimeSeconds FullPeriodDuration, double FullPeriodStdDevMax, double StdDevWarningThreshold, TestTypes StartConditions, params SpeedKilometresPerHour[] SpeedValues)
        {
            this.FullPeriodDuration = FullPeriodDuration;
            this.FullPeriodStdDevMax = FullPeriodStdDevMax;
            this.StdDevWarningThreshold = StdDevWarningThreshold;
            SetupCentreLineDeviationTest(StartConditions, SpeedValues);
        }

        public override ObservableCollection<object> Results
        {
            get { return results; }
            protected set { results = value; }
        }

        private TestTypes StartCondition { get; set; }

        private TestTypes EndCondition { get; set; }

        private TestTypes ActualStartCondition { get; set; }

        /// <summary>
        /// Speed passed to CheckForTriggerStart both for starting a run and for trigger resets.
        /// </summary>
        private SpeedKilometresPerHour MinimumTriggerSpeed_Kmh { get; set; }

        private TimeSeconds FullPeriodDuration { get; set; }

        private double FullPeriodStdDevMax { get; set; }

        private double AverageHeadingTolerance { get; set; }

        private double StdDevWarningThreshold { get; set; }

        /// <summary>
        /// Rolling window of recent samples, at most FullPeriodDuration × sampleRate long after
        /// each DoTest; clDistance holds the running distance at each of those samples.
        /// </summary>
        private List<VBoxData> clData { get; set; }

        private List<DistanceMetres> clDistance { get; set; }

        internal ResultTypes ResultType { get; set; }

        /// <summary>
        /// Centre-line heading in degrees from CalcCentreLine; it stays 0 when the window is too
        /// short or too scattered.
        /// </summary>
        internal double CentreLine { get; set; }

        /// <summary>
        /// Deviation before the latest step. It is paired with OldTestDistance so that
        /// CheckForLineCondition can find the value at an exact distance.
        /// </summary>
        internal double OldCentreLineDeviation { get; set; }

        internal double CentreLineDeviation { get; set; }

        internal double CentreLineDistance { get; set; }

        /// <summary>
        /// Holds a running sum of speeds during the run, not an average; GenerateTestResult divides
        /// it by SampleCount.
        /// </summary>
        internal SpeedKilometresPerHour AverageSpeed_Kmh { get; set; }

        /// <summary>
        /// Used for start-line or trigger starts with a line or distance end. Only the first speed
        /// value is read, as the minimum trigger speed, so SpeedValues needs at least one element.
        /// </summary>
        private void SetupCentreLineDeviationTest(TestTypes StartConditions, TestTypes endConditions, params SpeedKilometresPerHour[] SpeedValues)
        {
            clData = new List<VBoxData>();
            clDistance = new List<DistanceMetres>();
            Conditions.AutoCorrectDistanceStartSpeed = false;
            StartCondition = StartConditions;
            EndCondition = endConditions;
            MinimumTriggerSpeed_Kmh = SpeedValues[0];
        }

        /// <summary>
        /// Reads SpeedValues by position. With both Trigger and Speed set it needs exactly three
        /// values: end, minimum trigger, start. With only one of them set it needs at least two:
        /// end and minimum trigger, or end and start. Each flag whose values are missing is
        /// cleared, so Trigger|Speed with two values ends as None.
        /// </summary>
        private void SetupCentreLineDeviationTest(TestTypes StartConditions, params SpeedKilometresPerHour[] SpeedValues)
        {
            clData = new List<VBoxData>();
            clDistance = new List<DistanceMetres>();
            Conditions.AutoCorrectDistanceStartSpeed = false;
            StartCondition = StartConditions;
            if (StartCondition == (TestTypes.Trigger | TestTypes.Speed))
            {
                if (SpeedValues == null || SpeedValues.Length != 3)
                {
                    StartCondition = TestTypes.None;
                }
            }
            int startIndex = 0;
            if ((StartCondition & TestTypes.Trigger) == TestTypes.Trigger && SpeedValues != null && SpeedValues.Length >= 2)
            {
                Conditions.EndSpeed_Kmh = SpeedValues[0];
                MinimumTriggerSpeed_Kmh = SpeedValues[1];
                // Moves the start speed to index 2 when a trigger speed occupies index 1.
                startIndex = 1;
            }
            else
            {
                StartCondition &= ~TestTypes.Trigger;
            }
            if ((StartCondition & TestTypes.Speed) == TestTypes.Speed && SpeedValues != null && SpeedValues.Length >= 2)
            {
                Conditions.EndSpeed_Kmh = SpeedValues[0];
                Conditions.StartSpeed_Kmh = SpeedValues[1 + startIndex];
                Conditions.StartAccelerationType = AccelerationTypes.Braking;
            }
            else
            {
                StartCondition &= ~TestTypes.Speed;
            }
        }

        protected override bool CheckForEndOfTest()
        {
            bool testFinished = false;
            if (((BrakeTest.ApplicationSettings)Application.Current.Resources["AppSettings"]).Mode == BrakeTest.Mode.BrakeTest)
            {
                testFinished = CheckForEndSpeed();
            }
            else if (EndCondition == TestTypes.Distance)
            {
                testFinished = CheckForEndDistance(_endDistance);
            }
            else
            {
                double TempEndTime = 0d;
                double TempTestDistance = 0d;
                double TempEndSpeed_Kmh = 0d;
                // A finish-line crossing supplies its own end time, distance and speed, which then
                // replace the current values.
                if (CheckForSplit(_splits, _finishLine, _gateWidth, ref TempEndTime, ref TempTestDistance, ref TempEndSpeed_Kmh))
                {
                    EndTime = TempEndTime;
                    TestDistance = TempTestDistance;
                    ActualEndSpeed_Kmh = TempEndSpeed_Kmh;
                    testFinished = true;
                }
            }
            return testFinished;
        }

        /// <summary>
        /// Records at most one line per call. The value comes from FindExactValue, using the
        /// previous and current distance and deviation at the due distance; with 10 m spacing,
        /// results fall at 10, 20, 30 m.
        /// </summary>
        internal void CheckForLineCondition()
        {
            if (_useLineCondition && TestDistance >= _nextLineDistance)
            {
                _lineResults.Add(new LineResult(_nextLineDistance, Melmevo.Core.Maths.FindExactValue(TestDistance, OldTestDistance, _nextLineDistance, CentreLineDeviation, OldCentreLineDeviation)));
                _nextLineDistance += _lineDistance;
            }
        }

        protected override void GenerateTestResult()
        {
            // Adds the final sample's step before the totals are read.
            CalcCLDistanceAndDeviation();
            // End speed and time come from the current sample; the average speed is the speed sum
            // divided by SampleCount.
            Results.Add(new CentrelineDeviationTestResult(ActualStartSpeed_Kmh, Data[TestIndex].SpeedKilometresPerHour, StartTime, Data[TestIndex].UtcTime, TestDistance, CentreLineDeviation, CentreLineDistance, CentreLine, ResultType, AverageSpeed_Kmh / SampleCount, _lineResults, _centrelineDistance, _centrelineDeviation));
        }

        protected override void ResetOnTestStart()
        {
            base.ResetOnTestStart();
            _lineResults = new List<LineResult>();
        }

        protected override void DoTest()
        {
            clData.Add(Data[TestIndex]);
            if (clDistance.Count > 0)
            {
                // Distance is integrated from the current and previous speed over one sample
                // interval. clDistance is therefore cumulative, and only differences within the
                // window carry meaning.
                clDistance.Add(Melmevo.FileRoutines.Calculate.Distance(clDistance[clDistance.Count - 1], new DataNowAndThen(clData[clData.Count - 1].SpeedKilometresPerHour, clData[clData.Count - 2].SpeedKilometresPerHour), 1d / sampleRate));
            }
            else
            {
                clDistance.Add(0d);
            }
            // Once the window is full, each new sample evicts the oldest, keeping
            // FullPeriodDuration × sampleRate entries; 2 s at 10 Hz holds 20 samples. The gate
            // geometry is computed when the count first equals that size, using the current
            // position.
            if (sampleRate > 0d)
            {
                if (clData.Count > FullPeriodDuration * sampleRate)
                {
                    clData.RemoveAt(0);
                    clDistance.RemoveAt(0);
                }
                else if (clData.Count == FullPeriodDuration * sampleRate && _splits != null)
                {
                    LapTiming.LapTiming.CalculateVirtualGateInformation(_splits);
                    LapTiming.BasePoint.Calculate(Data[TestIndex].LatitudeYMinutes, Data[TestIndex].LongitudeXMinutes, _splits);
                }
            }
            // Start checks run in the order trigger, speed, start line; the later checks are
            // skipped once Status is Started.
            if (Status != TestStatus.Running)
            {
                if ((StartCondition & TestTypes.Trigger) == TestTypes.Trigger && CheckForTriggerStart(MinimumTriggerSpeed_Kmh, false))
                {
                    ActualStartCondition = TestTypes.Trigger;
                    // For trigger-started runs, this overrides the end speed taken from
                    // SpeedValues[0] with 0.
                    Conditions.EndSpeed_Kmh = 0d;
                }
                if (Status != TestStatus.Started && (StartCondition & TestTypes.Speed) == TestTypes.Speed && CheckForStartSpeed())
                {
                    ActualStartCondition = TestTypes.Speed;
                }
                if (Status != TestStatus.Started && (StartCondition & TestTypes.StartLine) == TestTypes.StartLine)
                {
                    double tempStartTime = 0.0;
                    double tempTestDistance = 0.0;
                    double tempStartSpeed_Kmh = 0.0;
                    if (CheckForSplit(_splits, _startLine, _gateWidth, ref tempStartTime, ref tempTestDistance, ref tempStartSpeed_Kmh))
                    {
                        Status = TestStatus.Started;
                        StartTime = tempStartTime;
                        TestDistance = 0d;
                        ActualStartSpeed_Kmh = tempStartSpeed_Kmh;
                        ActualStartCondition = TestTypes.StartLine;
                    }
                }
                // Speed and start-line starts fix the centre line here from the window before the
                // start; a trigger start does not reach SetTestStart on this path.
                if (Status == TestStatus.Started && ActualStartCondition != TestTypes.Trigger)
                {
                    SetTestStart();
                }
            }
            DoTestRunning();
        }

        /// <summary>
        /// Resets the per-run deviation state, seeds the speed sum with the start sample and
        /// computes the centre line; the result type decides whether later samples are integrated.
        /// </summary>
        internal void SetTestStart()
        {
            OldCentreLineDeviation = 0d;
            CentreLineDeviation = 0d;
            CentreLineDistance = 0d;
            AverageSpeed_Kmh = Data[TestIndex].SpeedKilometresPerHour;
            ResultType = CalcCentreLine();
            _centrelineDistance.Clear();
            _centrelineDeviation.Clear();
            _centrelineDistance.Add(0d);
            _centrelineDeviation.Add(0d);
            if (_useLineCondition)
            {
                _nextLineDistance = _lineDistance;
            }
        }

        /// <summary>
        /// Returns NotEnoughData if the window is shorter than FullPeriodDuration × sampleRate.
        /// Otherwise a spread above StdDevWarningThreshold marks ThresholdExceeded but still sets
        /// the centre line. A spread not below FullPeriodStdDevMax gives OutsideTolerance and
        /// leaves the centre line at 0.
        /// </summary>
        private ResultTypes CalcCentreLine()
        {
            ResultTypes res;
            CentreLine = 0d;
            if (!(clData.Count >= FullPeriodDuration * sampleRate))
            {
                res = ResultTypes.NotEnoughData;
            }
            else
            {
                res = ResultTypes.OK;
                double AvgHeading = GetHeadingAvg(FullPeriodDuration);
                double StdDev = GetHeadingStdDev(FullPeriodDuration, AvgHeading);
                if (StdDev > StdDevWarningThreshold)
                {
                    res = ResultTypes.ThresholdExceeded;
                }
                if (StdDev < FullPeriodStdDevMax)
                {
                    CentreLine = AvgHeading;
                }
                else
                {
                    res = ResultTypes.OutsideTolerance;
                }
            }
            return res;
        }

        /// <summary>
        /// Root mean square of each heading's wrapped offset from Average over the first length
        /// samples; returns 0 when the window length rounds to zero.
        /// </summary>
        private double GetHeadingStdDev(TimeSeconds Duration, double Average)
        {
            int i;
            double HeadingDifference = 0d;
            double varHeading = 0d;
            double StdDev = 0d;
            int length = (int)(Duration * sampleRate);
            if (length != 0)
            {
                // Uses the first length entries of clData, which are the full window once it is
                // full.
                for (i = length - 1; i >= 0; i--)
                {
                    HeadingDifference = clData[i].Heading - Average;
                    HeadingDifference = CorrectHeading(HeadingDifference, -180d, 180d);
                    varHeading += HeadingDifference * HeadingDifference;
                }
                StdDev = Math.Sqrt(varHeading / length);
            }
            return StdDev;
        }

        /// <summary>
        /// Distance-weighted mean heading. Each sample's offset from the window's last heading is
        /// wrapped to ±180° and weighted by the metres the sample covers in one interval. The
        /// weighted offsets are summed, divided by the window distance and added back to that last
        /// heading. An earlier 10° against a last heading of 350° counts as +20°, not −340°. If the
        /// window distance is 0, the result is 0°.
        /// </summary>
        private double GetHeadingAvg(TimeSeconds Duration)
        {
            double res;
            int i;
            double HeadingDifference = 0d;
            double WeightedHeadingSum = 0d;
            int length = (int)(Duration * sampleRate);
            for (i = length - 1; i >= 0; i--)
            {
                HeadingDifference = clData[i].Heading - clData[length - 1].Heading;
                HeadingDifference = CorrectHeading(HeadingDifference, -180d, 180d);
                WeightedHeadingSum += HeadingDifference * (clData[i].SpeedKilometresPerHour / 3.6) / sampleRate;
            }
            double WindowDistance = clDistance[clDistance.Count - 1] - clDistance[0];
            if (WindowDistance == 0d)
            {
                res = 0d;
            }
            else
            {
                res = clData[length - 1].Heading + WeightedHeadingSum / WindowDistance;
            }
            return CorrectHeading(res, 0d, 360d);
        }

        /// <summary>
        /// Shifts the value by whole turns until it lies within the limits; with the limits used
        /// here that is (−180°, 180°] for offsets and [0°, 360°] for headings. For example, −340
        /// becomes 20, then 380, then 20 again.
        /// </summary>
        private double CorrectHeading(double HeadingToCorrect, double lowLimit, double highLimit)
        {
            while (HeadingToCorrect < -lowLimit)
            {
                HeadingToCorrect += 360d;
            }
            while (HeadingToCorrect > highLimit)
            {
                HeadingToCorrect -= 360d;
            }
            return HeadingToCorrect;
        }

        /// <summary>
        /// Each running sample adds its deviation step, and adds its speed to the sum that is later
        /// averaged.
        /// </summary>
        protected override void ProcessTestRunning()
        {
            base.ProcessTestRunning();
            CalcCLDistanceAndDeviation();
            AverageSpeed_Kmh += Data[TestIndex].SpeedKilometresPerHour;
        }

        internal void CalcCLDistanceAndDeviation()
        {
            if (ResultType == ResultTypes.OK || ResultType == ResultTypes.ThresholdExceeded)
            {
                // The lateral step per sample is speed in m/s over one sample interval ×
                // sin(heading offset). For example, 36 km/h at 10 Hz with a 30° offset gives 10/10
                // × 0.5 = 0.5 m. The distance along the centre line takes cos(heading offset).
                double Theta = (CentreLine - clData[clData.Count - 1].Heading) * Math.PI / 180d;
                double Step = clData[clData.Count - 1].SpeedKilometresPerHour / 3.6 / sampleRate * Math.Sin(Theta);
                double Difference = CentreLine > clData[clData.Count - 1].Heading ? CentreLine - clData[clData.Count - 1].Heading : clData[clData.Count - 1].Heading - CentreLine;
                // When the heading is between 90° and 270° away from the centre line, the sign of
                // the sideways step is reversed.
                if (Difference >= 90d && Difference <= 270d)
                {
                    Step *= -1d;
                }
                OldCentreLineDeviation = CentreLineDeviation;
                CentreLineDeviation += Step;
                CentreLineDistance += clData[clData.Count - 1].SpeedKilometresPerHour / 3.6 / sampleRate * Math.Cos(Theta);
            }
            else
            {
                // Without a usable centre line the deviation stays 0, but each sample is still
                // appended so the lists stay in step with the run.
                CentreLineDistance = 0d;
                CentreLineDeviation = 0d;
                OldCentreLineDeviation = 0d;
            }
            _centrelineDeviation.Add(CentreLineDeviation);
            // Pairs each deviation with the test distance, not with the distance along the centre
            // line.
            _centrelineDistance.Add(TestDistance);
        }

        /// <summary>
        /// Acts only while Running. A trigger start resets on a new trigger more than 3 s after
        /// StartTime. A speed start resets when both the current sample and the one two before it
        /// are at or above the start speed. A start-line start, after 3 s, restarts in place on a
        /// new crossing instead of resetting.
        /// </summary>
        protected override void CheckForReset()
        {
            if (Status == TestStatus.Running)
            {
                if (ActualStartCondition == TestTypes.Trigger)
                {
                    if (Data[TestIndex].UtcTime - StartTime > 3d && CheckForTriggerStart(MinimumTriggerSpeed_Kmh, false))
                    {
                        Status = TestStatus.Reset;
                    }
                }
                else
                {
                    if (ActualStartCondition == TestTypes.Speed)
                    {
                        // Falls back to the first sample when fewer than two earlier samples
                        // exist.
                        int Index = TestIndex > 1 ? TestIndex - 2 : 0;
                        if (Data[TestIndex].SpeedKilometresPerHour >= Conditions.StartSpeed_Kmh && Data[Index].SpeedKilometresPerHour >= Conditions.StartSpeed_Kmh)
                        {
                            Status = TestStatus.Reset;
                        }
                    }
                    else if (ActualStartCondition == TestTypes.StartLine && Data[TestIndex].UtcTime - StartTime > 3d)
                    {
                        double TempStartTime = 0d;
                        double TempTestDistance = 0d;
                        double TempStartSpeed_Kmh = 0d;
                        if (CheckForSplit(_splits, _startLine, _gateWidth, ref TempStartTime, ref TempTestDistance, ref TempStartSpeed_Kmh))
                        {
                            StartTime = TempStartTime;
                            TestDistance = 0d;
                            Status = TestStatus.Started;
                            ActualStartSpeed_Kmh = TempStartSpeed_Kmh;
                            ActualStartCondition = TestTypes.StartLine;
                            SetTestStart();
                        }
                    }
                }
            }
            // Clearing the start condition lets DoTest choose a fresh one on the next start.
            if (Status == TestStatus.Reset)
            {
                ActualStartCondition = TestTypes.None;
            }
        }

        /// <summary>
        /// OK and ThresholdExceeded both carry a centre line and integrate deviation; NotEnoughData
        /// and OutsideTolerance leave the deviation at 0.
        /// </summary>
        public enum ResultTypes
        {
            NotEnoughData = 0,
            OK = 1,
            ThresholdExceeded = 2,
            OutsideTolerance = 3,
        }
    }
}
