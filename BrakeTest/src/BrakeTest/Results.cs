/*
 * Presents the selected test result as display strings and pairs a line value with a measured
 * distance. Each CurrentResults property reads ApplicationSettings.SelectedResult from application
 * resources on every get. The text therefore follows whichever result is selected at that moment
 * and is empty when none is selected.
 */
using Melmevo.DataSource;
using Melmevo.Core;
using System.Windows;

namespace BrakeTest
{
    /// <summary>
    /// Holds no state of its own and raises no change notifications, so a binding shows a newly
    /// selected result only when it is read again.
    /// </summary>
    public class CurrentResults
    {
        public string TriggerSpeed
        {
            get
            {
                // A null SelectedResult yields an empty string; otherwise the value's own ToString
                // is used, and the same pattern holds for every property here.
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.TriggerSpeed_KMH.ToString();
            }
        }
        public string EndSpeed
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.ClEndSpeed_KMH.ToString();
            }
        }
        public string AverageSpeed
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.AverageSpeed_KMH.ToString();
            }
        }
        public string TriggerDistance
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.TriggerDistance_M.ToString();
            }
        }
        public string CorrectedDistance
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.CorrectedDistance_M.ToString();
            }
        }
        public string BrakeDistance
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.BrakeDistance_M.ToString();
            }
        }
        public string AverageDecel
        {
            get
            {
                // Uses a string the result has already formatted, rather than formatting a number
                // here.
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.AverageDeceleration_GString;
            }
        }
        public string MFDD
        {
            get
            {
                // Fixed to two decimals, so an MFDD of 7.456 shows as "7.46".
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.MFDD.ToString("0.00");
            }
        }
        public string CentrelineDeviation
        {
            get
            {
                return ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult == null ? string.Empty : ((ApplicationSettings)(Application.Current.Resources["AppSettings"])).SelectedResult.CentreLineDeviation_M.ToString();
            }
        }
    }
}

namespace Melmevo.PerformanceTests
{
    /// <summary>
    /// Immutable pair of distances: the setters are private, and only the constructor assigns them.
    /// </summary>
    public class LineResult
    {
        public Melmevo.DataSource.DistanceMetres LineValue { get; private set; }
        public Melmevo.DataSource.DistanceMetres Result { get; private set; }
        public LineResult(Melmevo.DataSource.DistanceMetres lineValue, Melmevo.DataSource.DistanceMetres result)
        {
            LineValue = lineValue;
            Result = result;
        }
    }
}
