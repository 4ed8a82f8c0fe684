using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using LapTiming;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Globalised_Enum;

namespace Melmevo.PerformanceTests
{
  /// <summary>
  /// Base class used for all performance tests
  /// </summary>
  public abstract class PerformanceTest
  {

    /// <summary>
    /// Types of accelerations
    /// </summary>
    [TypeConverter(typeof(GlobalisedStringConverter))]
    public enum AccelerationTypes
    {
      None,
      Accelerating,
      Braking,
    };

    /// <summary>
    /// The way the MFDD start and end values are given
    /// </summary>
    public enum MFDDStartEndValueTypes
    {
      Percent,
      Speed,
    };

    /// <summary>
    /// The current status of the performance test
    /// </summary>
    [Flags]
    public enum TestStatus
    {
      Started = 1,
      Running = 2,
      Ended = 4,
      Reset = 8
    };

    /// <summary>
    /// The types the public various performance tests
    /// </summary>
    [Flags]
    public enum TestTypes
    {
      None = 0x0,
      Trigger = 0x1,
      Speed = 0x2,
      StartLine = 0x4,
      FinishLine = 0x8,
      Distance = 0x10
    }

    /// <summary>
    /// Class used to wrap up the conditions of the various performance tests
    /// </summary>
    protected class TestConditions
    {
      public SpeedKilometresPerHour? StartSpeed_Kmh { get; set; }
      public SpeedKilometresPerHour? EndSpeed_Kmh { get; set; }

      public bool AutoCorrectDistanceStartSpeed { get; set; }
      public SpeedKilometresPerHour? CorrectedDistanceStartSpeed_Kmh { get; set; }

      public AccelerationTypes StartAccelerationType { get; set; }
      public AccelerationTypes EndAccelerationType { get; set; }
    }

    /// <summary>
    /// Class used to wrap up the results of the various performance tests
    /// </summary>
    protected class MFDDData
    {

      internal MFDDData()
      {
        TargetSpeed = new SpeedKilometresPerHour[2];
        Distance = new DistanceMetres[2];
      }

      /// <summary>
      /// Process the data for the MFDD/Z test
      /// </summary>
      /// <param name="Data">The VBox data</param>
      /// <param name="TestIndex">The test index</param>
      /// <param name="CurrentDistance">The current distance</param>
      /// <param name="OldDistance">The old distance</param>
      internal void ProcessData(List<VBoxData> Data, int TestIndex, DistanceMetres CurrentDistance, DistanceMetres OldDistance)
      {
        // A target only counts when the speed falls through it between the previous and current
        // sample. Distance[i] == 0 marks a target that has not been crossed yet, so only the first
        // crossing is recorded. TestIndex must be at least 1.
        for (int i = 0; i < 2; i++)
          if (TargetSpeed[i] > 0 && Distance[i] == 0 && Data[TestIndex].SpeedKilometresPerHour <= TargetSpeed[i] && Data[TestIndex - 1].SpeedKilometresPerHour > TargetSpeed[i])
          {
            double v = Maths.Interpolate(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour, TargetSpeed[i]);
            // v is the interpolation fraction from Maths.Interpolate. It moves the distance back
            // from the current sample toward the previous one, to where the target speed was
            // crossed.
            Distance[i] = CurrentDistance - (CurrentDistance - OldDistance) * v;
          }
      }

      /// <summary>
      /// Calculate the result for the MFDD/Z test and stores it in the Result property
      /// </summary>
      internal void CalculateResult()
      {
        if (Distance[1] - Distance[0] > 0)
          Result = (Math.Pow(TargetSpeed[0], 2) - Math.Pow(TargetSpeed[1], 2)) / (25.92 * (Distance[1] - Distance[0]));
      }

      /// <summary>
      /// Resets the MFDD/Z data after a test has completed
      /// </summary>
      internal void Reset()
      {
        TargetSpeed[0] = 0;
        TargetSpeed[1] = 0;
        Distance[0] = 0;
        Distance[1] = 0;
        Result = 0;
      }

      /// <summary>
      /// Sets the target after the start speed has been detected
      /// </summary>
      /// <param name="StartSpeed">The start speed</param>
      internal void SetTargetSpeeds(SpeedKilometresPerHour StartSpeed)
      {
        if (StartEndValueType == MFDDStartEndValueTypes.Percent)
        {
          // With percent values the targets scale with the detected start speed. For example, at
          // 100 km/h, 80 % and 10 % give targets of 80 and 10 km/h.
          TargetSpeed[0] = StartSpeed * (StartValue / 100.0);
          TargetSpeed[1] = StartSpeed * (EndValue / 100.0);
        }
        else
        {
          TargetSpeed[0] = StartValue;
          TargetSpeed[1] = EndValue;
        }
      }

      public double StartValue { get; set; }
      public double EndValue { get; set; }
      public MFDDStartEndValueTypes StartEndValueType;
      public SpeedKilometresPerHour[] TargetSpeed { get; set; }
      public DistanceMetres[] Distance { get; set; }

      private double result;
      public double Result
      {
        get { return result; }
        private set { result = value; }
      }

    }

    /// <summary>
    /// The current status of the performance test
    /// </summary>
    protected TestStatus status;

    private EventHandler<NewTestResultEventArgs> newTestResult;

    /// <summary>
    /// An event fired when a new test result has been generated
    /// </summary>
    public event EventHandler<NewTestResultEventArgs> NewTestResult
    {
      add
      {
        EventHandler<NewTestResultEventArgs> eventHandler = this.newTestResult;
        EventHandler<NewTestResultEventArgs> eventHandler1;
        // Lock-free subscribe. If another thread changed the delegate between the read and
        // CompareExchange, the loop retries with the newer value, so no handler is lost.
        do
        {
          eventHandler1 = eventHandler;
          EventHandler<NewTestResultEventArgs> eventHandler2 = (EventHandler<NewTestResultEventArgs>)Delegate.Combine(eventHandler1, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<NewTestResultEventArgs>>(ref this.newTestResult, eventHandler2, eventHandler1);
        }
        while ((object)eventHandler != (object)eventHandler1);
      }
      remove
      {
        EventHandler<NewTestResultEventArgs> eventHandler = this.newTestResult;
        EventHandler<NewTestResultEventArgs> eventHandler1;
        // Same compare-and-swap retry as for adding, so concurrent removals do not overwrite each
        // other.
        do
        {
          eventHandler1 = eventHandler;
          EventHandler<NewTestResultEventArgs> eventHandler2 = (EventHandler<NewTestResultEventArgs>)Delegate.Remove(eventHandler1, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<NewTestResultEventArgs>>(ref this.newTestResult, eventHandler2, eventHandler1);
        }
        while ((object)eventHandler != (object)eventHandler1);
      }
    }

    private static EventHandler<DataBeingProcessedEventArgs> dataBeingProcessed;

    /// <summary>
    /// An event fired when new VBox data has been processed
    /// </summary>
    public static event EventHandler<DataBeingProcessedEventArgs> DataBeingProcessed
    {
      add
      {
        EventHandler<DataBeingProcessedEventArgs> eventHandler = PerformanceTest.dataBeingProcessed;
        EventHandler<DataBeingProcessedEventArgs> eventHandler1;
        do
        {
          eventHandler1 = eventHandler;
          EventHandler<DataBeingProcessedEventArgs> eventHandler2 = (EventHandler<DataBeingProcessedEventArgs>)Delegate.Combine(eventHandler1, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<DataBeingProcessedEventArgs>>(ref PerformanceTest.dataBeingProcessed, eventHandler2, eventHandler1);
        }
        while ((object)eventHandler != (object)eventHandler1);
      }
      remove
      {
        EventHandler<DataBeingProcessedEventArgs> eventHandler = PerformanceTest.dataBeingProcessed;
        EventHandler<DataBeingProcessedEventArgs> eventHandler1;
        do
        {
          eventHandler1 = eventHandler;
          EventHandler<DataBeingProcessedEventArgs> eventHandler2 = (EventHandler<DataBeingProcessedEventArgs>)Delegate.Remove(eventHandler1, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<DataBeingProcessedEventArgs>>(ref PerformanceTest.dataBeingProcessed, eventHandler2, eventHandler1);
        }
        while ((object)eventHandler != (object)eventHandler1);
      }
    }

    /// <summary>
    /// The results of the current performance test
    /// </summary>
    public abstract ObservableCollection<object> Results
    {
      get;
      protected set;
    }

    /// <summary>
    /// Storage for the results of the performance test
    /// </summary>
    protected ObservableCollection<object> results = new ObservableCollection<object>();

    /// <summary>
    /// Gets or sets the sample rate
    /// </summary>
    protected static double sampleRate = 0;
    protected static double oldsampleRate = 0;

    /// <summary>
    /// Gets or sets the index of the current VBox data sample
    /// </summary>
    protected static int TestIndex { get; private set; }

    /// <summary>
    /// The buffer, the sample rate, TestIndex and the acceleration state are static, so every test
    /// instance shares them. Clearing or trimming them from one test changes what all the others
    /// see.
    /// </summary>
    private static List<VBoxData> data = new List<VBoxData>();
    
    /// <summary>
    /// Gets or sets the storage for the stored VBox data
    /// </summary>
    protected static List<VBoxData> Data
    {
      get { return data; }
      private set { data = value; }
    }

    private static List<List<CanChannel>> canData = new List<List<CanChannel>>();
    /// <summary>
    /// Gets or sets the storage for the stored can data
    /// </summary>
    protected static List<List<CanChannel>> CanData
    {
      get { return canData; }
      private set { canData = value; }
    }

    private static AccelerationTypes accelType;
    protected static AccelerationTypes AccelerationType
    {
      get { return accelType; }
      set { accelType = value; }
    }

    /// <summary>
    /// The extra conditions for the test
    /// </summary>
    protected TestConditions Conditions { get; set; }

    /// <summary>
    /// Gets or sets the current performance test status
    /// </summary>
    public TestStatus Status
    {
      get { return status; }
      protected set
      {
        // ResetOnTestStart runs before the new value is stored. Its Reset sets status to 0 first,
        // and the assignment below then overwrites that with Started. Swapping the order would
        // leave the status at 0.
        if (status != value)
        {
          if (value == TestStatus.Started)
            ResetOnTestStart();

          status = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the speed that was detected for the start condition, this could be different to the required start condition if a different test is being used
    /// </summary>
    private SpeedKilometresPerHour actualStartSpeed_Kmh;
    protected SpeedKilometresPerHour ActualStartSpeed_Kmh { get { return actualStartSpeed_Kmh; } set { actualStartSpeed_Kmh = value; } }

    /// <summary>
    /// Gets or sets the speed that was detected for the end condition, this could be different to the required end condition if a different test is being used
    /// </summary>
    protected SpeedKilometresPerHour ActualEndSpeed_Kmh { get; set; }
    /// <summary>
    /// Gets or sets the test StartLine time
    /// </summary>
    protected TimeSeconds StartTime { get; set; }
    /// <summary>
    /// Gets or sets the test end time
    /// </summary>
    protected TimeSeconds EndTime { get; set; }
    /// <summary>
    /// Gets or sets the current test distance
    /// </summary>
    protected DistanceMetres TestDistance { get; set; }
    /// <summary>
    /// Gets or sets the previous distance
    /// </summary>
    protected DistanceMetres OldTestDistance { get; set; }
    /// <summary>
    /// Gets or sets the sample count
    /// </summary>
    protected int SampleCount { get; set; }

    /// <summary>
    /// Checks the incoming data for predetermined conditions, such as deceleration or applied brakes, when these conditions are matched the test can be terminated so that other data can be collated, for example, slaloms
    /// </summary>
    protected abstract bool CheckForEndOfTest();
    /// <summary>
    /// Generates the results of a performance test
    /// </summary>
    protected abstract void GenerateTestResult();
    /// <summary>
    /// Carries out the performance test
    /// </summary>
    protected abstract void DoTest();
    /// <summary>
    /// Performs a check on the incoming data, if a reset is required (this ensures that the start data matches the current incoming data)
    /// </summary>
    protected abstract void CheckForReset();

    /// <summary>
    /// Create a new instance of the PerformanceTest class
    /// </summary>
    public PerformanceTest()
    {
      AccelerationType = AccelerationTypes.None;
      // Directions default to None, so start and end checks rely on crossings and on the start/end
      // speed order unless a test sets them.
      Conditions = new TestConditions();
      Conditions.StartAccelerationType = AccelerationTypes.None;
      Conditions.EndAccelerationType = AccelerationTypes.None;
    }

    /// <summary>
    /// Adds new VBox and can data to the data store
    /// </summary>
    /// <param name="NewData">The VBox data</param>
    /// <param name="NewCanData">The can data</param>
    public static void AddNewData(VBoxData NewData, List<CanChannel> NewCanData)
    {
      Data.Add(NewData.Clone());
      if (NewCanData != null)
      {
        List<CanChannel> Channels = new List<CanChannel>(NewCanData);
        CanData.Add(Channels);
      }

      // A new sample rate is accepted only once two samples in a row report the same rate, so a
      // single odd reading cannot resize the window.
      if (NewData.SampleRateHz == oldsampleRate)
        sampleRate = oldsampleRate;
      oldsampleRate = NewData.SampleRateHz;
      // The window holds 2 × sampleRate + 1 samples, and TestIndex points at the middle one, so
      // every check has one second of data before and after it. For example, at 10 Hz the buffer
      // keeps 21 samples and TestIndex is 10. Nothing is evaluated until the buffer first grows
      // past that size.
      if (sampleRate > 0 && Data.Count > ((2 * sampleRate) + 1))
      {
        Data.RemoveAt(0);
        if (CanData.Count > 0)
          CanData.RemoveAt(0);
        TestIndex = (int)sampleRate;
        CheckForAccelOrDecel();
      }
    }

    /// <summary>
    /// Checks the incoming speed is up to the given start speed
    /// </summary>
    protected bool CheckForStartSpeed()
    {
      bool bResult = false;

      // Conditions.StartSpeed_Kmh must have a value, because .Value on a null nullable throws. A
      // start speed of zero disables this check.
      if (Maths.Compare(Conditions.StartSpeed_Kmh.Value, 0) != ValueIs.Equal)
      {

        // Upward crossing of the start speed. It starts the test either when the vehicle is
        // accelerating and the test asks for that, or when no direction is set and the end speed
        // is not below the start speed.
        if (Data[TestIndex].SpeedKilometresPerHour > Conditions.StartSpeed_Kmh.Value &&
        Data[TestIndex - 1].SpeedKilometresPerHour <= Conditions.StartSpeed_Kmh.Value)
        {
          if (AccelerationType == AccelerationTypes.Accelerating && Conditions.StartAccelerationType == AccelerationTypes.Accelerating)
            bResult = true;

          if (Conditions.StartAccelerationType == AccelerationTypes.None && Conditions.EndSpeed_Kmh != null && Conditions.StartSpeed_Kmh <= Conditions.EndSpeed_Kmh)
            bResult = true;
        }

        // Downward crossing. This is the mirror of the above, used for braking tests or when the
        // end speed is below the start speed.
        if (Data[TestIndex].SpeedKilometresPerHour < Conditions.StartSpeed_Kmh.Value &&
            Data[TestIndex - 1].SpeedKilometresPerHour >= Conditions.StartSpeed_Kmh.Value)
        {
          if (AccelerationType == AccelerationTypes.Braking && Conditions.StartAccelerationType == AccelerationTypes.Braking)
            bResult = true;

          if (Conditions.StartAccelerationType == AccelerationTypes.None && Conditions.EndSpeed_Kmh != null && Conditions.StartSpeed_Kmh > Conditions.EndSpeed_Kmh)
            bResult = true;
        }


        if (bResult)
        {
          SetStartOfTestForSpeedStart();

          if (Conditions.StartSpeed_Kmh > 0)
          {
            // The start time is interpolated to the moment of the crossing. The distance already
            // covered since then is estimated at the current sample's speed.
            StartTime = Maths.FindExactValue(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour, Conditions.StartSpeed_Kmh.Value, Data[TestIndex].UtcTime, Data[TestIndex - 1].UtcTime);
            TestDistance = Data[TestIndex].SpeedKilometresPerHour * SpeedConstants.KilometresPerHourToMetresPerSecond * (Data[TestIndex].UtcTime - StartTime);
          }
        }
      }

      return bResult;
    }

    /// <summary>
    /// Sets the start of test information up for the speed start condition (test has been triggered)
    /// </summary>
    private void SetStartOfTestForSpeedStart()
    {
      this.Status = TestStatus.Started;
      StartTime = Data[TestIndex].UtcTime;
      ActualStartSpeed_Kmh = Conditions.StartSpeed_Kmh.Value;
    }

    /// <summary>
    /// Checks the incoming data has triggered the test to start
    /// </summary>
    /// <param name="MinimumTriggerSpeed_Kmh">This is a minimum speed required for the test to start, this is most useful for stopwatch triggering based tests</param>
    /// <param name="InterpolateTriggerSpeed">Use this to determine wether the trigger speed is interpolated, which has a direct effect on the system latency</param>
    protected bool CheckForTriggerStart(SpeedKilometresPerHour MinimumTriggerSpeed_Kmh, bool InterpolateTriggerSpeed)
    {
      bool bTriggered = false;

      // Are we going faster than the minimum requested speed?
      if (Data[TestIndex].SpeedKilometresPerHour > MinimumTriggerSpeed_Kmh)
      {
        // Is this a traditional VBox or an IMU?
        if ((Data[TestIndex].VBoxType == VBoxType.VBox) ||
            (Data[TestIndex].VBoxType == VBoxType.Dash4)) // <-- Note: Dash 4 robot is set-up as VBox
        {
          bTriggered = Data[TestIndex].TriggerEventTimeSeconds > 0.0;
        }
        else // We are using the stopwatch trigger and not a traditional VBox
        {
          bTriggered = ((Data[TestIndex].BrakeTrigger == true) &&
                        (Data[TestIndex - 1].BrakeTrigger == false));
        }
      }

      // Did we meet the criteria?
      if (bTriggered)
      {
        // Define when the start trigger occurs (sets the start speed and start distance)
        SetStartOfTestForTriggerStart(InterpolateTriggerSpeed);
      }

      return bTriggered;
    }

    /// <summary>
    /// Sets the start of test information up for the trigger start condition
    /// </summary>
    /// <param name="InterpolateTriggerSpeed">Use this to determine wether the trigger speed is interpolated, which has a direct effect on the system latency</param>
    private void SetStartOfTestForTriggerStart(bool InterpolateTriggerSpeed)
    {
      Status = TestStatus.Started;

      int TriggerIndex = TestIndex;

      // Is this a traditional VBox or an IMU?
      if ((Data[TestIndex].VBoxType == VBoxType.VBox) ||
         (Data[TestIndex].VBoxType == VBoxType.Dash4)) // <-- Note: Dash 4 robot is set-up as VBox
      {
        // Remove all the seconds portion of the trigger time for t= 0.0
        double TimeRemoved = Data[TestIndex].TriggerEventTimeSeconds;
        // The trigger time is the delay since the trigger, and each whole sample period steps
        // TriggerIndex back one sample. For example, at 10 Hz a trigger time of 0.23 s steps back
        // 2 samples and leaves 0.03 s.
        while (TimeRemoved >= (1 / sampleRate))
        {
          TimeRemoved -= (1 / sampleRate);
          TriggerIndex--;
        }
        // Work out the distance we travelled from the trigger event to the current location
        double Distance = TimeRemoved * (SpeedConstants.KilometresPerHourToMetresPerSecond * Data[TestIndex].SpeedKilometresPerHour);

        StartTime = Data[TriggerIndex].UtcTime - TimeRemoved;

        int Counter = TriggerIndex;
        CentrelineDeviationTest cldTest = null;

        // If this is a centreline deviation test, set the start list and initialise the data
        if (this is CentrelineDeviationTest)
        {
          cldTest = (CentrelineDeviationTest)this;
          cldTest.SetTestStart();
          cldTest.AverageSpeed_Kmh = Data[TriggerIndex].SpeedKilometresPerHour;
        }
        // integrate the speed from the trigger event to determine the correct trigger distance
        while (Counter < TestIndex)
        {
          Counter++;
          TestDistance = Calculate.Distance(TestDistance, new DataNowAndThen(Data[Counter].SpeedKilometresPerHour, Data[Counter - 1].SpeedKilometresPerHour), (1 / sampleRate));

          // If this is a centreline deviation test, calculate the new distance and deviation through the integration process
          if (cldTest != null)
          {
            cldTest.AverageSpeed_Kmh += Data[Counter].SpeedKilometresPerHour;
            cldTest.CalcCLDistanceAndDeviation();
          }
          // Increment the sample count (so we don't end on the first sample of the test)
          SampleCount++;
        }

        TestDistance += Distance;       // Add on the time we lost when not sampling data

        // Should we interpolate the actual trigger speed (ut of getting a more accurate test start speed, but adding latency to the system)?
        if (InterpolateTriggerSpeed) // Using this setting provides for a more accurate information (start speed and distance) but at the expense of latency
        {
          // Reads the sample before TriggerIndex, so TriggerIndex must stay at least 1.
          ActualStartSpeed_Kmh = Maths.FindExactValue(Data[TriggerIndex].UtcTime, Data[TriggerIndex - 1].UtcTime, StartTime, Data[TriggerIndex].SpeedKilometresPerHour, Data[TriggerIndex - 1].SpeedKilometresPerHour);
        }
        else                         // Set-up the trigger speed as the speed when the trigger event was activated on odometry data (not the interpolated data)
        {
          ActualStartSpeed_Kmh = Data[TriggerIndex].SpeedKilometresPerHour;
        }
      }
      else // Commence test sampling
      {
        // Stopwatch-trigger devices have no trigger delay. The whole buffer is cleared, and
        // sampling starts again from the trigger.
        ResetTestData();
      }
    }

    /// <summary>
    /// Checks the incoming data for the speed stop condition
    /// </summary>
    protected bool CheckForEndSpeed()
    {
      bool bResult = false;

      if ((Data[TestIndex].SpeedKilometresPerHour >= Conditions.EndSpeed_Kmh.Value) && AccelerationType == AccelerationTypes.Accelerating && Conditions.EndAccelerationType == AccelerationTypes.Accelerating)
        bResult = true;

      if ((Data[TestIndex].SpeedKilometresPerHour <= Conditions.EndSpeed_Kmh.Value) && ((AccelerationType == AccelerationTypes.Braking && Conditions.EndAccelerationType == AccelerationTypes.Braking) || Conditions.EndSpeed_Kmh.Value == 0))
        bResult = true;

      if (Conditions.EndAccelerationType == AccelerationTypes.None)
      {
        // When no direction is required, only an actual crossing of the end speed counts. More
        // than half a second of samples must also have passed, so the test cannot end on the
        // samples right after it starts.
        if (data[TestIndex].SpeedKilometresPerHour >= Conditions.EndSpeed_Kmh.Value && Data[TestIndex - 1].SpeedKilometresPerHour < Conditions.EndSpeed_Kmh.Value && SampleCount > Data[TestIndex].SampleRateHz / 2)
          bResult = true;

        if (data[TestIndex].SpeedKilometresPerHour <= Conditions.EndSpeed_Kmh.Value && Data[TestIndex - 1].SpeedKilometresPerHour > Conditions.EndSpeed_Kmh.Value && SampleCount > Data[TestIndex].SampleRateHz / 2)
          bResult = true;
      }

      // An end speed of 0 is treated as reaching the minimum speed constant, because the speed may
      // never read exactly zero.
      if (Conditions.EndSpeed_Kmh == 0 && Data[TestIndex].SpeedKilometresPerHour <= SpeedConstants.MinimumSpeedKilometresPerHour && Data[TestIndex - 1].SpeedKilometresPerHour > SpeedConstants.MinimumSpeedKilometresPerHour && SampleCount > Data[TestIndex].SampleRateHz / 2)
        bResult = true;

      if (bResult)
      {
        EndTime = Data[TestIndex].UtcTime;

        // Only end speeds above the minimum are interpolated. For a stop, the end time and
        // distance stay at the current sample.
        if (Conditions.EndSpeed_Kmh > SpeedConstants.MinimumSpeedKilometresPerHour)
        {
          double v = Maths.Interpolate(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour, Conditions.EndSpeed_Kmh.Value);
          // OldTestDistance must hold the previous sample's distance, which CalculateDistance sets
          // before the end check runs.
          TestDistance -= (TestDistance - OldTestDistance) * v;
          EndTime = Maths.FindExactValue(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour, Conditions.EndSpeed_Kmh.Value, Data[TestIndex].UtcTime, Data[TestIndex - 1].UtcTime);
        }
      }

      return bResult;
    }

    /// <summary>
    /// Checks the incoming data for a specific distance
    /// </summary>
    /// <param name="endDistance">The distance that was detected for the end condition, this could be different to the required end condition if a different test is being used</param>
    protected bool CheckForEndDistance(double endDistance)
    {
      bool bResult = false;

      if (TestDistance >= endDistance)
      {
        bResult = true;
        // The time is interpolated between the last two distances, and then the distance is fixed
        // to the requested value, so the result reports exactly endDistance.
        EndTime = Maths.FindExactValue(TestDistance, OldTestDistance, endDistance, Data[TestIndex].UtcTime, Data[TestIndex - 1].UtcTime);
        TestDistance = endDistance;
      }

      return bResult;
    }

    protected bool CheckForSplit(List<SplitPoint> splits, SplitPoint split, double gateWidth, ref double time, ref double distance, ref double speed)
    {
      bool Triggered = false;
      DataNowAndThen LatitudeYMinutes = new DataNowAndThen(Data[TestIndex].LatitudeYMinutes, Data[TestIndex - 1].LatitudeYMinutes);
      DataNowAndThen LongitudeXMinutes = new DataNowAndThen(Data[TestIndex].LongitudeXMinutes, Data[TestIndex - 1].LongitudeXMinutes);
      DataNowAndThen UtcTime = new DataNowAndThen(Data[TestIndex].UtcTime, Data[TestIndex - 1].UtcTime);
      DataNowAndThen Distance = new DataNowAndThen(TestDistance, OldTestDistance);
      DataNowAndThen Speed = new DataNowAndThen(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour);

      /// Split gate speed calculation
      SplitResult[] gateResult = LapTiming.LapTiming.VirtualGate(splits, gateWidth, BasePoint.Ratio,
                                                                              Data[TestIndex].UtcTime,
                                                                              LatitudeYMinutes,
                                                                              LongitudeXMinutes,
                                                                              new DataNowAndThen[] { UtcTime, Distance, Speed });
      foreach (SplitResult result in gateResult)
      {
        if (result.Split.Equals(split))
        {
          Triggered = true;
          // The order of the values follows the array passed in: time, distance, speed.
          time = result.InterpolatedValues[0];
          distance = result.InterpolatedValues[1];
          speed = result.InterpolatedValues[2];
          break;
        }
      }

      return Triggered;
    }

    /// <summary>
    /// Processes incoming data for the performance test
    /// </summary>
    /// <param name="NewData">The new VBox data</param>
    public virtual void ProcessData(VBoxData NewData)
    {
      // Tests run only once the shared window is full and TestIndex points inside it.
      if (sampleRate > 0 && Data.Count >= (2 * sampleRate) + 1 && TestIndex > 0)
      {
        if (dataBeingProcessed != null)
        {
          // CAN data is optional, so the CAN list can be shorter than the VBox list. In that case
          // null is passed.
          if (CanData.Count > TestIndex)
            dataBeingProcessed(this, new DataBeingProcessedEventArgs(Data[TestIndex], CanData[TestIndex]));
          else
            dataBeingProcessed(this, new DataBeingProcessedEventArgs(Data[TestIndex], null));
        }
        CheckForReset();

        DoTest();
      }
    }

    private static void CheckForAccelOrDecel()
    {
      // This index looks up to 10 samples ahead of TestIndex, limited to the last buffered sample.
      // This works because TestIndex sits one second back from the newest sample.
      int LookAheadIndex = TestIndex + 10 < Data.Count ? TestIndex + 10 : Data.Count - 1;
      int LowSpeedOldIndex, NormalSpeedOldIndex;
      // The lookback depends on the rate. At 20 Hz or below it is 2 samples for low speed and 10
      // for normal speed. Above 20 Hz it is 10 and 50. For example, at 100 Hz normal speed
      // compares against the sample 0.5 s earlier.
      if (sampleRate <= 20)
      {
        LowSpeedOldIndex = TestIndex > 1 ? TestIndex - 2 : 0;
        NormalSpeedOldIndex = TestIndex > 9 ? TestIndex - 10 : 0;
      }
      else
      {
        LowSpeedOldIndex = TestIndex > 9 ? TestIndex - 10 : 0;
        NormalSpeedOldIndex = TestIndex > 49 ? TestIndex - 50 : 0;
      }

      // Below 5 km/h, braking is judged over the short lookback with a 0.36 km/h drop, and
      // accelerating is judged by looking ahead. This lets a launch from standstill be seen before
      // the speed has risen at TestIndex.
      if (Data[TestIndex].SpeedKilometresPerHour < 5)
      {
        if (Data[TestIndex].SpeedKilometresPerHour - Data[LowSpeedOldIndex].SpeedKilometresPerHour <= -0.36)
          AccelerationType = AccelerationTypes.Braking;
        else if (Data[LookAheadIndex].SpeedKilometresPerHour - Data[TestIndex].SpeedKilometresPerHour >= 0.25)
          AccelerationType = AccelerationTypes.Accelerating;
        else
          AccelerationType = AccelerationTypes.None;
      }
      else
      {
        if (Data[TestIndex].SpeedKilometresPerHour - Data[NormalSpeedOldIndex].SpeedKilometresPerHour <= -0.5)
          AccelerationType = AccelerationTypes.Braking;
        else if (Data[TestIndex].SpeedKilometresPerHour - Data[NormalSpeedOldIndex].SpeedKilometresPerHour >= 0.25)
          AccelerationType = AccelerationTypes.Accelerating;
        else
          AccelerationType = AccelerationTypes.None;
      }
    }

    /// <summary>
    /// Checks wether the running state needs to be invoked
    /// </summary>
    protected void DoTestRunning()
    {
      // The sample on which the test starts only moves it to Running. Distance and end checks
      // begin with the next sample.
      if (Status == TestStatus.Started)
        Status = TestStatus.Running;
      else if ((Status & TestStatus.Running) == TestStatus.Running)
        ProcessTestRunning();
    }

    /// <summary>
    /// Calculates the running state for a given test
    /// </summary>
    protected virtual void ProcessTestRunning()
    {
      // SampleCount is increased before the end checks, which need it to be more than half a
      // second of samples.
      SampleCount++;

      CalculateDistance();

      if (CheckForEndOfTest())
      {
        Status = TestStatus.Ended;

        GenerateTestResult();

        if (newTestResult != null)
          newTestResult(this, new NewTestResultEventArgs((PerformanceTestResult)Results[Results.Count - 1]));
      }
      else if (this is CentrelineDeviationTest)
        ((CentrelineDeviationTest)this).CheckForLineCondition();
    }

    /// <summary>
    /// Calculates the distance using the odometry channel (does not take errors into account for such things as the correct tyre sizes)
    /// </summary>
    private void CalculateDistance()
    {
      // The previous distance is kept so end conditions can interpolate between the last two
      // samples.
      OldTestDistance = TestDistance;
      TestDistance = Calculate.Distance(TestDistance, new DataNowAndThen(Data[TestIndex].SpeedKilometresPerHour, Data[TestIndex - 1].SpeedKilometresPerHour), (1 / Data[TestIndex].SampleRateHz));
    }

    /// <summary>
    /// Resets the data when the test has started
    /// </summary>
    protected virtual void ResetOnTestStart()
    {
      ActualStartSpeed_Kmh = 0;
      ActualEndSpeed_Kmh = 0;
      StartTime = 0;
      EndTime = 0;
      TestDistance = 0;
      OldTestDistance = 0;
      SampleCount = 0;
      Reset();
    }

    /// <summary>
    /// Reset the test data
    /// </summary>
    public void ResetTestData()
    {
      // This clears the static buffer shared by every test. Processing waits until the window
      // fills again.
      Data.Clear();
      CanData.Clear();
      ResetOnTestStart();
      TestIndex = 0;
    }

    /// <summary>
    /// Clears the test results for a given test
    /// </summary>
    public void ClearResults()
    {
      Results.Clear();
    }

    /// <summary>
    /// Resets the test results and test data
    /// </summary>
    public void ResetTestAndResultData()
    {
      ClearResults();
      ResetTestData();
    }

    /// <summary>
    /// Performs a generic reset on the test data 
    /// </summary>
    protected void Reset()
    {
      // Status 0 matches none of the flags, so neither Started nor Running checks pass until a
      // test starts again.
      Status = 0;
    }
  }
}
