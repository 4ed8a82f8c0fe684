using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.DataSource;

namespace BrakeTest
{
    /// <summary>
    /// The main window: mode and unit choices, the setup screens, saving, the results list with
    /// the selected result beside it, the result charts and the live graph.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["AppSettings"];

        public MainWindow()
        {
            InitializeComponent();
            ModeChoice.ItemsSource = Enum.GetValues(typeof(Mode));
            ModeChoice.SelectedItem = appSettings.Mode;
            Choice(SpeedChoice, typeof(SpeedUnit), "Speed.Units");
            Choice(DistanceChoice, typeof(DistanceUnit), "Distance.Units");
            Choice(AccelerationChoice, typeof(AccelerationUnit), "Acceleration.Units");
            CurrentResultsPanel.DataContext = new CurrentResults();
            // The setup screen hides itself by clearing its DataContext.
            SetupView.DataContextChanged += (sender, e) => SetupView.Visibility = SetupView.DataContext == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Offers an enum's values and binds the choice to the FormatOptions unit at path.
        /// </summary>
        private static void Choice(ComboBox box, Type units, string path)
        {
            box.ItemsSource = Enum.GetValues(units);
            box.SetBinding(ComboBox.SelectedItemProperty, new Binding(path) { Source = FormatOptions.Instance });
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (appSettings.Mode != (Mode)ModeChoice.SelectedItem)
            {
                appSettings.Mode = (Mode)ModeChoice.SelectedItem;
                ((TestSettings)Application.Current.Resources["TestSettings"]).CreateTest();
            }
        }

        private void ResultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            appSettings.SelectedResult = ResultsList.SelectedItem as TestResults;
            CurrentResultsPanel.DataContext = new CurrentResults();
        }

        private void TestSetup_Click(object sender, RoutedEventArgs e)
        {
            SetupView.DataContext = new TestSetup();
        }

        private void GraphSetup_Click(object sender, RoutedEventArgs e)
        {
            new CurrentGraphSetup { Owner = this }.ShowDialog();
        }

        private void SaveResults_Click(object sender, RoutedEventArgs e)
        {
            SaveDataWindow saveWindow = new SaveDataWindow { Owner = this };
            saveWindow.ShowDialog();
            if (saveWindow.SaveRequired)
                Excel.Excel.SaveResults();
        }
    }
}
