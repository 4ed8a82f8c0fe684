using Melmevo.DataSource;

namespace Melmevo.PerformanceTests
{
  /// <summary>
  /// The settings a centreline deviation test is made from
  /// </summary>
  public class CentrelineDeviationSettings
  {
    /// <summary>
    /// Seconds of samples before the start that the reference heading is averaged over
    /// </summary>
    public double FullPeriodDuration { get; set; } = 2;
    /// <summary>
    /// Heading spread (degrees) at or above which no centre line is taken
    /// </summary>
    public double FullPeriodStdDevMax { get; set; } = 2;
    /// <summary>
    /// Heading spread (degrees) above which the result is flagged
    /// </summary>
    public double StdDevWarningThreshold { get; set; } = 1;
    public bool UseHardwareTrigger { get; set; } = true;
    public bool UseSoftwareTrigger { get; set; } = true;
    public PerformanceTest.TestTypes StartCondition { get; set; }
    public PerformanceTest.TestTypes EndCondition { get; set; }
    public SplitPoint StartLine { get; set; }
    public SplitPoint FinishLine { get; set; }
    public double GateWidthMetres { get; set; } = 10;
    public double EndDistanceMetres { get; set; } = 100;
    public bool UseLineCondition { get; set; }
    public double LineConditionMetres { get; set; } = 10;
  }
}
