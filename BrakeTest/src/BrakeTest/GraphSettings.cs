using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Steema.TeeChart.WPF;
using Steema.TeeChart.WPF.Styles;

namespace BrakeTest
{
    /// <summary>
    /// Settings of the four result bar charts.
    /// </summary>
    public class BarGraphSettings
    {
        /// <summary>
        /// Shows each bar's value above it.
        /// </summary>
        public bool ShowValues { get; set; }

        /// <summary>
        /// Applies the settings to the four charts that BarGraphView has put in the resources.
        /// </summary>
        public void SetupCharts()
        {
            foreach (string key in new[] { "TriggerSpeedChart", "CorrectedDistanceChart", "BrakeDistanceChart", "AverageDecelChart" })
            {
                ((Bar3D)((TChart)Application.Current.Resources[key]).Series[0]).Marks.Visible = ShowValues;
            }
        }
    }

    /// <summary>
    /// A channel the live graph can show, with its line colour.
    /// </summary>
    public class CurrentGraphSeries
    {
        public CurrentGraphSeries(string Name, Color Colour)
        {
            this.Name = Name;
            this.Colour = Colour;
        }

        public string Name { get; private set; }
        public Color Colour { get; private set; }
    }

    /// <summary>
    /// Settings of the live graph: which channels are on which axis, the axis ranges, the seconds
    /// shown and the speed below which the graph starts again.
    /// </summary>
    public class CurrentGraphSettings
    {
        public const string Speed = "Speed";
        public const string LatAcc = "Lat Acc";
        public const string LongAcc = "Long Acc";

        public ObservableCollection<CurrentGraphSeries> AvailableChannelsDisplayStrings { get; private set; } = new ObservableCollection<CurrentGraphSeries>
        {
            new CurrentGraphSeries(LatAcc, Colors.Blue),
        };
        public ObservableCollection<CurrentGraphSeries> LeftAxisChannelsDisplayStrings { get; private set; } = new ObservableCollection<CurrentGraphSeries>
        {
            new CurrentGraphSeries(Speed, Colors.Red),
        };
        public ObservableCollection<CurrentGraphSeries> RightAxisChannelsDisplayStrings { get; private set; } = new ObservableCollection<CurrentGraphSeries>
        {
            new CurrentGraphSeries(LongAcc, Colors.Green),
        };

        /// <summary>
        /// Seconds shown across the graph.
        /// </summary>
        public int TimeBase { get; set; } = 20;
        public double ResetSpeed_Kmh { get; set; } = 5;

        public bool LeftAxisAutoScaleMaximum { get; set; } = true;
        public bool LeftAxisAutoScaleMinimum { get; set; } = true;
        public double LeftAxisMaximum { get; set; } = 200;
        public double LeftAxisMinimum { get; set; }
        public bool RightAxisAutoScaleMaximum { get; set; } = true;
        public bool RightAxisAutoScaleMinimum { get; set; } = true;
        public double RightAxisMaximum { get; set; } = 1;
        public double RightAxisMinimum { get; set; } = -1;

        private List<LoggedCANChannels> canChannels = new List<LoggedCANChannels>();

        /// <summary>
        /// Takes the CAN channels that are sent and placed on an axis.
        /// </summary>
        public void UpdateGraphCanChannels()
        {
            canChannels = ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels
                .FindAll(channel => channel.IsBeingSentOverSerial && channel.Axis != LoggedCANChannels.CurrentGraphAxis.None);
        }

        /// <summary>
        /// Builds the live graph's series and axes from the settings; each series is titled with
        /// its channel's name.
        /// </summary>
        public void SetupChart()
        {
            TChart chart = (TChart)Application.Current.Resources["CurrentGraphChart"];
            chart.Series.Clear();
            foreach (CurrentGraphSeries channel in LeftAxisChannelsDisplayStrings)
                chart.Series.Add(new Line { Title = channel.Name, Color = channel.Colour, VertAxis = VerticalAxis.Left });
            foreach (CurrentGraphSeries channel in RightAxisChannelsDisplayStrings)
                chart.Series.Add(new Line { Title = channel.Name, Color = channel.Colour, VertAxis = VerticalAxis.Right });
            foreach (LoggedCANChannels channel in canChannels)
                chart.Series.Add(new Line { Title = channel.NameAndUnits, Color = channel.Colour, VertAxis = channel.Axis == LoggedCANChannels.CurrentGraphAxis.Left ? VerticalAxis.Left : VerticalAxis.Right });
            chart.Axes.Left.AutomaticMaximum = LeftAxisAutoScaleMaximum;
            chart.Axes.Left.AutomaticMinimum = LeftAxisAutoScaleMinimum;
            chart.Axes.Left.Maximum = LeftAxisMaximum;
            chart.Axes.Left.Minimum = LeftAxisMinimum;
            chart.Axes.Right.AutomaticMaximum = RightAxisAutoScaleMaximum;
            chart.Axes.Right.AutomaticMinimum = RightAxisAutoScaleMinimum;
            chart.Axes.Right.Maximum = RightAxisMaximum;
            chart.Axes.Right.Minimum = RightAxisMinimum;
            chart.Axes.Bottom.SetMinMax(0, TimeBase);
        }
    }
}
