/*
 * Builds and saves the setup of the live current graph. The view model reads CurrentGraphSettings
 * and the CAN channel list from application resources. It wraps each series or channel in a
 * coloured Label and sorts the labels into an available list and left and right axis lists. The
 * window moves labels between these lists, and OK calls Update, which writes the axes, reset speed
 * and list membership back and then rebuilds the chart. A label's Tag tells the two kinds apart: a
 * string names a stored series, and a LoggedCANChannels object is a live channel whose Axis field
 * records where it sits.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using System.Windows.Media;

namespace BrakeTest
{
    /// <summary>
    /// Holds an editable copy of the graph settings. Nothing reaches CurrentGraphSettings until
    /// Update runs, except colour changes to CAN channels, which the double-click handler writes
    /// straight onto the channel object.
    /// </summary>
    class CurrentGraphSetupViewModel
    {
        public CurrentGraphSetupViewModel()
        {
            // This constructor, Update and AxisRange.AddChannels all cast the same resource
            // entries, so those entries must hold CurrentGraphSettings and ApplicationSettings or
            // the cast throws.
            CurrentGraphSettings currentGraphSettings = ((CurrentGraphSettings)Application.Current.Resources["CurrentGraphSettings"]);
            AvailableChannels = new ObservableCollection<Label>();
            // Stored series come first in the available list, each tagged with its name string,
            // and CAN channels follow them.
            foreach (CurrentGraphSeries channel in currentGraphSettings.AvailableChannelsDisplayStrings)
            {
                 Label l = new Label()
                {
                    Content = new TextBlock { Text = channel.Name },
                    Foreground = new SolidColorBrush(channel.Colour),
                    Tag = channel.Name,
                };
                l.MouseDoubleClick +=new System.Windows.Input.MouseButtonEventHandler(l_MouseDoubleClick);
                AvailableChannels.Add(l);
            }
            foreach (LoggedCANChannels channel in ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels)
            {
                // Only channels sent over serial that are not yet on an axis are offered here;
                // channels marked Left or Right are picked up by AxisRange.AddChannels instead.
                if (channel.IsBeingSentOverSerial && channel.Axis == LoggedCANChannels.CurrentGraphAxis.None)
                {
                    Label l = new Label()
                    {
                        Content = new TextBlock { Text = channel.NameAndUnits },
                        Foreground = new SolidColorBrush(channel.Colour),
                        Tag = channel,
                    };
                    l.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(l_MouseDoubleClick);
                    AvailableChannels.Add(l);
                }
            }
            TimeBase = currentGraphSettings.TimeBase;
            double resetSpeedMultiplier, distanceMultiplier, accelerationMultiplier;
            // The multiplier turns the stored km/h into display units, and Update divides by it to
            // go back; with a multiplier of 2, a stored 50 shows as 100 here and is saved as 50
            // again.
            Helper.GetMultipliers(out distanceMultiplier, out resetSpeedMultiplier, out accelerationMultiplier);
            ResetSpeed_Kmh = currentGraphSettings.ResetSpeed_Kmh * resetSpeedMultiplier;

            LeftAxis = new AxisRange()
            {
                IsAutoMaximum = currentGraphSettings.LeftAxisAutoScaleMaximum,
                IsAutoMinimum = currentGraphSettings.LeftAxisAutoScaleMinimum,
                Maximum = currentGraphSettings.LeftAxisMaximum,
                Minimum = currentGraphSettings.LeftAxisMinimum,
            };
            // AddChannels replaces the axis's Channels collection outright, so calling it again
            // would drop any labels the user has moved onto that axis.
            LeftAxis.AddChannels(currentGraphSettings.LeftAxisChannelsDisplayStrings, LoggedCANChannels.CurrentGraphAxis.Left);
            RightAxis = new AxisRange()
            {
                IsAutoMaximum = currentGraphSettings.RightAxisAutoScaleMaximum,
                IsAutoMinimum = currentGraphSettings.RightAxisAutoScaleMinimum,
                Maximum = currentGraphSettings.RightAxisMaximum,
                Minimum = currentGraphSettings.RightAxisMinimum,
            };
            RightAxis.AddChannels(currentGraphSettings.RightAxisChannelsDisplayStrings, LoggedCANChannels.CurrentGraphAxis.Right);
        }

        /// <summary>
        /// Shared by every label in all three lists. The WinForms ColorDialog works with
        /// System.Drawing.Color, so the WPF brush colour is copied in by its A, R, G and B bytes
        /// and copied back out the same way.
        /// </summary>
        internal static void l_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog c = new System.Windows.Forms.ColorDialog();
            SolidColorBrush scb = (SolidColorBrush)((Label)sender).Foreground;
            c.Color = System.Drawing.Color.FromArgb(scb.Color.A, scb.Color.R, scb.Color.G, scb.Color.B);
            if (c.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ((Label)sender).Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.Color.A, c.Color.R, c.Color.G, c.Color.B));
                // A CAN channel keeps its colour on the channel object, which is set here at once
                // and stays changed even if the dialog is later cancelled. A series keeps its
                // colour only in the label brush until Update copies it into the settings.
                if (((Label)sender).Tag is LoggedCANChannels)
                {
                    ((LoggedCANChannels)((Label)sender).Tag).Colour = System.Windows.Media.Color.FromArgb(c.Color.A, c.Color.R, c.Color.G, c.Color.B);
                }
            }
            // Marks the click handled so it doesn't bubble further up the element tree.
            e.Handled = true;
        }

        public AxisRange LeftAxis { get; set; }
        public AxisRange RightAxis { get; set; }
        public int TimeBase { get; set; }
        private double resetSpeed;
        public double ResetSpeed_Kmh 
        { 
            get
            {
                return resetSpeed;
            }
            set
            {
                // Every value passes through Maths.Round with 3 places, so a display value such as
                // 80.46719 is kept as 80.467, and Update converts that rounded figure back to
                // km/h.
                resetSpeed = Maths.Round(value, 3);
            }
        }
        public ObservableCollection<Label> AvailableChannels { get; set; }

        /// <summary>
        /// Called from OK_Click. Each list is walked in turn: string-tagged labels rebuild that
        /// list's series from the label text and brush colour, and channel-tagged labels set the
        /// matching channel's Axis to the list they ended in. Each series list is cleared first, so
        /// a series appears only where its label now sits.
        /// </summary>
        internal void Update()
        {
            double resetSpeedMultiplier, distanceMultiplier, accelerationMultiplier;
            Helper.GetMultipliers(out distanceMultiplier, out resetSpeedMultiplier, out accelerationMultiplier);
            CurrentGraphSettings currentGraphSettings = ((CurrentGraphSettings)Application.Current.Resources["CurrentGraphSettings"]);

            currentGraphSettings.TimeBase = TimeBase;
            currentGraphSettings.ResetSpeed_Kmh = this.ResetSpeed_Kmh / resetSpeedMultiplier;

            currentGraphSettings.LeftAxisAutoScaleMaximum = LeftAxis.IsAutoMaximum;
            currentGraphSettings.LeftAxisAutoScaleMinimum = LeftAxis.IsAutoMinimum;
            currentGraphSettings.LeftAxisMaximum = LeftAxis.Maximum;
            currentGraphSettings.LeftAxisMinimum = LeftAxis.Minimum;

            currentGraphSettings.RightAxisAutoScaleMaximum = RightAxis.IsAutoMaximum;
            currentGraphSettings.RightAxisAutoScaleMinimum = RightAxis.IsAutoMinimum;
            currentGraphSettings.RightAxisMaximum = RightAxis.Maximum;
            currentGraphSettings.RightAxisMinimum = RightAxis.Minimum;

            currentGraphSettings.AvailableChannelsDisplayStrings.Clear();
            foreach (Label label in AvailableChannels)
            {
                if (label.Tag is string)
                {
                    currentGraphSettings.AvailableChannelsDisplayStrings.Add(new CurrentGraphSeries(((TextBlock)label.Content).Text, ((SolidColorBrush)label.Foreground).Color));
                }
                else
                {
                    // The label holds the channel object itself, so this search finds that entry
                    // in AllCANChannels and marks it as not plotted.
                    foreach (LoggedCANChannels channel in ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels)
                    {
                        if (channel == (LoggedCANChannels)label.Tag)
                        {
                            channel.Axis = LoggedCANChannels.CurrentGraphAxis.None;
                        }
                    }
                }
            }
            currentGraphSettings.LeftAxisChannelsDisplayStrings.Clear();
            foreach (Label label in LeftAxis.Channels)
            {
                if (label.Tag is string)
                {
                    currentGraphSettings.LeftAxisChannelsDisplayStrings.Add(new CurrentGraphSeries(((TextBlock)label.Content).Text, ((SolidColorBrush)label.Foreground).Color));
                }
                else
                {
                    foreach (LoggedCANChannels channel in ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels)
                    {
                        if (channel == (LoggedCANChannels)label.Tag)
                        {
                            channel.Axis = LoggedCANChannels.CurrentGraphAxis.Left;
                        }
                    }
                }
            }
            currentGraphSettings.RightAxisChannelsDisplayStrings.Clear();
            foreach (Label label in RightAxis.Channels)
            {
                if (label.Tag is string)
                {
                    currentGraphSettings.RightAxisChannelsDisplayStrings.Add(new CurrentGraphSeries(((TextBlock)label.Content).Text, ((SolidColorBrush)label.Foreground).Color));
                }
                else
                {
                    foreach (LoggedCANChannels channel in ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels)
                    {
                        if (channel == (LoggedCANChannels)label.Tag)
                        {
                            channel.Axis = LoggedCANChannels.CurrentGraphAxis.Right;
                        }
                    }
                }
            }
            // Both calls come after every Axis value and series list has been written, so they see
            // the final layout.
            currentGraphSettings.UpdateGraphCanChannels();
            currentGraphSettings.SetupChart();
        }

        /// <summary>
        /// Header text made of the localised "Reset Speed" resource followed by the current speed
        /// units in brackets, using the format "{0} ({1})".
        /// </summary>
        public string ResetSpeedText
        {
            get
            {
                return string.Format("{0} ({1})", Application.Current.Resources["Reset Speed"], Melmevo.Core.GlobalisedEnumConverter.ConvertToString(Melmevo.DataSource.FormatOptions.Instance.Speed.Units));
            }
        }
    }

    /// <summary>
    /// Holds one axis's scaling choice, its manual limits and the labels plotted on it.
    /// </summary>
    class AxisRange
    {
        public bool IsAutoMaximum { get; set; }
        public bool IsAutoMinimum { get; set; }

        /// <summary>
        /// Inverse view of IsAutoMaximum. Setting either property changes the same stored flag, so
        /// the two always disagree; IsManualMinimum does the same for IsAutoMinimum.
        /// </summary>
        public bool IsManualMaximum
        {
            get
            {
                return !IsAutoMaximum;
            }
            set
            {
                IsAutoMaximum = !value;
            }
        }

        public bool IsManualMinimum
        {
            get
            {
                return !IsAutoMinimum;
            }
            set
            {
                IsAutoMinimum = !value;
            }
        }

        public double Maximum { get; set; }
        public double Minimum { get; set; }

        public ObservableCollection<Label> Channels { get; set; }

        /// <summary>
        /// Rebuilds Channels from scratch: stored series first, tagged by name, then every serial
        /// channel whose Axis equals the given side. The Axis argument must match the list being
        /// filled, or channels would show on the wrong side.
        /// </summary>
        internal void AddChannels(ObservableCollection<CurrentGraphSeries> channels, LoggedCANChannels.CurrentGraphAxis Axis)
        {
            Channels = new ObservableCollection<Label>();
            foreach (CurrentGraphSeries channel in channels)
            {
                Label l = new Label()
                {
                    Content = new TextBlock { Text = channel.Name },
                    Foreground = new SolidColorBrush(channel.Colour),
                    Tag = channel.Name,
                };
                l.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(CurrentGraphSetupViewModel.l_MouseDoubleClick);
                Channels.Add(l);
            }
            foreach (LoggedCANChannels channel in ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels)
            {
                if (channel.IsBeingSentOverSerial && channel.Axis == Axis)
                {
                    Label l = new Label()
                    {
                        Content = new TextBlock { Text = channel.NameAndUnits },
                        Foreground = new SolidColorBrush(channel.Colour),
                        Tag = channel,
                    };
                    l.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(CurrentGraphSetupViewModel.l_MouseDoubleClick);
                    Channels.Add(l);
                }
            }
        }

    }
}

namespace BrakeTest
{
    /// <summary>
    /// The live graph setup dialog: channels are moved between the available list and the two
    /// axes; OK writes the choices back through the view model.
    /// </summary>
    public partial class CurrentGraphSetup : Window
    {
        /// <summary>
        /// Created in the field initializer, so it already exists when the constructor assigns
        /// DataContext.
        /// </summary>
        private readonly CurrentGraphSetupViewModel model = new CurrentGraphSetupViewModel();

        public CurrentGraphSetup()
        {
            // DataContext is set before InitializeComponent so the XAML bindings find the model as
            // soon as they are created.
            DataContext = model;
            InitializeComponent();
        }

        /// <summary>
        /// Moves the selected label object itself, so its Tag and brush go with it, and nothing
        /// happens when no item is selected. The label is removed from source before it is added to
        /// target, so it is never in two lists at once.
        /// </summary>
        private static void Move(ListBox from, ObservableCollection<Label> source, ObservableCollection<Label> target)
        {
            Label label = from.SelectedItem as Label;
            if (label != null)
            {
                source.Remove(label);
                target.Add(label);
            }
        }

        /// <summary>
        /// Each button pairs a ListBox with the collection it shows; if the pairing did not match,
        /// Remove would not find the selected label.
        /// </summary>
        private void ToLeft_Click(object sender, RoutedEventArgs e)
        {
            Move(AvailableList, model.AvailableChannels, model.LeftAxis.Channels);
        }

        private void ToRight_Click(object sender, RoutedEventArgs e)
        {
            Move(AvailableList, model.AvailableChannels, model.RightAxis.Channels);
        }

        private void FromLeft_Click(object sender, RoutedEventArgs e)
        {
            Move(LeftList, model.LeftAxis.Channels, model.AvailableChannels);
        }

        private void FromRight_Click(object sender, RoutedEventArgs e)
        {
            Move(RightList, model.RightAxis.Channels, model.AvailableChannels);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Settings are written before DialogResult is set, because setting it closes a window
            // opened with ShowDialog.
            model.Update();
            DialogResult = true;
        }
    }
}
