using System;
using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
  /// <summary>
  /// The values every performance test reports when a run ends
  /// </summary>
  public abstract class PerformanceTestResult
  {
    public SpeedKilometresPerHour StartSpeed_Kmh { get; private set; }
    public SpeedKilometresPerHour EndSpeed_Kmh { get; private set; }
    public TimeSeconds StartTime { get; private set; }
    public TimeSeconds EndTime { get; private set; }
    public DistanceMetres Distance_m { get; private set; }

    protected PerformanceTestResult(SpeedKilometresPerHour StartSpeed_Kmh, SpeedKilometresPerHour EndSpeed_Kmh, TimeSeconds StartTime, TimeSeconds EndTime, DistanceMetres Distance_m)
    {
      this.StartSpeed_Kmh = StartSpeed_Kmh;
      this.EndSpeed_Kmh = EndSpeed_Kmh;
      this.StartTime = StartTime;
      this.EndTime = EndTime;
      this.Distance_m = Distance_m;
    }
  }

  /// <summary>
  /// Carries the result of a run that has just ended
  /// </summary>
  public class NewTestResultEventArgs : EventArgs
  {
    public PerformanceTestResult Result { get; private set; }

    public NewTestResultEventArgs(PerformanceTestResult Result)
    {
      this.Result = Result;
    }
  }

  /// <summary>
  /// Carries the sample being processed and its CAN values (null when the sample has none)
  /// </summary>
  public class DataBeingProcessedEventArgs : EventArgs
  {
    public VBoxData Data { get; private set; }
    public List<CanChannel> CanData { get; private set; }

    public DataBeingProcessedEventArgs(VBoxData Data, List<CanChannel> CanData)
    {
      this.Data = Data;
      this.CanData = CanData;
    }
  }
}
