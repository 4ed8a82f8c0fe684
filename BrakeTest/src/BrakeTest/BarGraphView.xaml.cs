/*
 * Shows four 3D bar charts (trigger speed, corrected distance, brake distance and average
 * deceleration) with one bar per test result. The constructor publishes the charts as application
 * resources, gives each a single coloured Bar3D series and then calls the shared BarGraphSettings
 * to finish setting them up. After the first DataContext change the view subscribes to the shared
 * "TheResults" collection. From then on, any change to that collection or to a FormatOptions
 * property rebuilds every chart. A rebuild reads the results on the dispatcher thread, scales them
 * into the selected units and refills each series between BeginInit and EndInit.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System.Collections.Generic;
using Steema.TeeChart.WPF.Styles;
using Steema.TeeChart.WPF;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace BrakeTest
{
    /// <summary>
    /// Interaction logic for BarGraphView.xaml
    /// </summary>
    public partial class BarGraphView : UserControl
    {
        /// <summary>
        /// Parameterless delegate used with Dispatcher.Invoke so the results collection is read on
        /// the UI thread.
        /// </summary>
        private delegate void UIThreadDelegate();

        public BarGraphView()
        {
            this.InitializeComponent();
            // Each chart is registered application-wide under a fixed key before SetupCharts runs
            // below.
            App.Current.Resources.Add("TriggerSpeedChart", TriggerSpeed);
            App.Current.Resources.Add("CorrectedDistanceChart", CorrectedDistance);
            App.Current.Resources.Add("BrakeDistanceChart", BrakeDistance);
            App.Current.Resources.Add("AverageDecelChart", AvgDecel);
            // Titles come from the shared UnitStrings resource, so each header names the units
            // currently selected; each chart gets its own bar colour.
            InitializeChart(TriggerSpeed, ((UnitStrings)App.Current.Resources["UnitStrings"]).TriggerSpeed, Colors.Red);
            InitializeChart(CorrectedDistance, ((UnitStrings)App.Current.Resources["UnitStrings"]).CorrectedDistance, Colors.Blue);
            InitializeChart(BrakeDistance, ((UnitStrings)App.Current.Resources["UnitStrings"]).BrakeDistance, Colors.Green);
            InitializeChart(AvgDecel, ((UnitStrings)App.Current.Resources["UnitStrings"]).AverageDecel, Colors.Orange);
            ((BarGraphSettings)App.Current.Resources["BarGraphSettings"]).SetupCharts();

            // Subscription to the results collection is deferred until the DataContext first
            // changes; see the handler.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(BarGraphView_DataContextChanged);
            // A change to any FormatOptions property, such as a unit, refreshes both the titles
            // and the bar values.
            FormatOptions.Instance.PropertyChanged += new PropertyChangedEventHandler(FormatOptions_PropertyChanged);
        }

        /// <summary>
        /// Re-reads all four titles before rebuilding the data, so headers and values switch units
        /// together.
        /// </summary>
        private void FormatOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TriggerSpeed.Header.Text = ((UnitStrings)App.Current.Resources["UnitStrings"]).TriggerSpeed;
            CorrectedDistance.Header.Text = ((UnitStrings)App.Current.Resources["UnitStrings"]).CorrectedDistance;
            BrakeDistance.Header.Text = ((UnitStrings)App.Current.Resources["UnitStrings"]).BrakeDistance;
            AvgDecel.Header.Text = ((UnitStrings)App.Current.Resources["UnitStrings"]).AverageDecel;
            UpdateChartData();
        }

        private void BarGraphView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler unhooks itself so the CollectionChanged subscription is added only once,
            // however often the DataContext changes afterwards.
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(BarGraphView_DataContextChanged);
            ((Results)App.Current.Resources["TheResults"]).CollectionChanged += new NotifyCollectionChangedEventHandler(Results_CollectionChanged);
        }

        /// <summary>
        /// Every kind of collection change rebuilds all four charts from scratch; e.Action is not
        /// inspected.
        /// </summary>
        private void Results_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChartData();
        }

        /// <summary>
        /// Fills one list per chart with a value for each result, in collection order, scaled by a
        /// per-quantity multiplier; for example a stored 50 km/h shown in metres per second becomes
        /// 50 * KilometresPerHourToMetresPerSecond.
        /// </summary>
        private void UpdateChartData()
        {
            List<double> speed = new List<double>(), brakedist = new List<double>(), corrdist = new List<double>(), avgdecel = new List<double>();
            // The speed (kph) is multiplied by this to convert it to the selected units
            double speedMult = 1, distMult = 1, accelMult = 1;
            // Units not listed here fall to the default multiplier of 1, which leaves the stored
            // kph value unchanged.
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
            // The distance (metres) is multiplied by this to convert it to the selected units
            distMult = FormatOptions.Instance.Distance.Units == DistanceUnit.Metres ? 1 : DistanceConstants.MetresToFeet;
            // Acceleration multiplied by this to convert to selected units
            switch (FormatOptions.Instance.Acceleration.Units)
            {
                // Stored deceleration is in g; any unit not listed keeps the multiplier of 1 and
                // shows g.
                case AccelerationUnit.FeetPerSecondSquared:
                    accelMult = AccelerationConstants.GToFeetPerSecondSquared;
                    break;
                case AccelerationUnit.MetresPerSecondSquared:
                    accelMult = AccelerationConstants.GToMetresPerSecondSquared;
                    break;
                default:
                    accelMult = 1;
                    break;
            }
            // The speed needs to come from the dispatcher thread.
            UIThreadDelegate uiThread = new UIThreadDelegate(() =>
                {
                    // Enumerates the shared results collection; the lists are filled only here.
                    foreach (TestResults res in ((Results)App.Current.Resources["TheResults"]))
                    {
                        speed.Add(res.TriggerSpeed_KMH * speedMult);
                        corrdist.Add(res.CorrectedDistance_M * distMult);
                        brakedist.Add(res.BrakeDistance_M * distMult);
                        avgdecel.Add(res.AverageDeceleration_G * accelMult);
                    }
                });
            // Invoke is synchronous, so all four lists are complete before the charts are refilled
            // below.
            Dispatcher.Invoke(uiThread);
            // The four refills are bracketed by BeginInit and EndInit so they are applied as one
            // batch.
            ChartInit(true);
            AddChartData(TriggerSpeed, speed);
            AddChartData(CorrectedDistance, corrdist);
            AddChartData(BrakeDistance, brakedist);
            AddChartData(AvgDecel, avgdecel);
            ChartInit(false);
        }

        /// <summary>
        /// Creates exactly one series, which sits at index 0; AddChartData depends on that. Because
        /// ColorEach is false, every bar takes DataColour.
        /// </summary>
        private void InitializeChart(TChart Chart, string Title, Color DataColour)
        {
            Chart.Legend.Visible = false;
            Chart.Panel.MarginUnits = Steema.TeeChart.WPF.PanelMarginUnits.Pixels;
            Chart.Panel.MarginTop = 4;
            Chart.Panel.MarginBottom = 5;
            Chart.Panel.MarginLeft = 5;
            Chart.Panel.MarginRight = 10;

            // Add a new series
            Chart.Series.Add(new Bar3D());
            ((Bar3D)Chart.Series[0]).ColorEach = false;
            ((Bar3D)Chart.Series[0]).Marks.Visible = false;
            ((Bar3D)Chart.Series[0]).Color = DataColour;
            Chart.Header.Text = Title;
        }

        /// <summary>
        /// Replaces all points in series 0, using X = position + 1; for example, the third value
        /// becomes the bar at x = 3. An empty list leaves the chart empty.
        /// </summary>
        private void AddChartData(TChart Chart, List<double> Data)
        {
            Chart.Series[0].Clear();
            for (int i = 0; i < Data.Count; i++)
            {
                Chart.Series[0].Add((i + 1), Data[i]);
            }
        }

        /// <summary>
        /// True calls BeginInit on all four charts and false calls EndInit; calls are expected in
        /// that pair order.
        /// </summary>
        private void ChartInit(bool Start)
        {
            if (Start)
            {
                TriggerSpeed.BeginInit();
                CorrectedDistance.BeginInit();
                BrakeDistance.BeginInit();
                AvgDecel.BeginInit();
            }
            else
            {
                TriggerSpeed.EndInit();
                CorrectedDistance.EndInit();
                BrakeDistance.EndInit();
                AvgDecel.EndInit();
            }
        }
    }
}
