using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Melmevo.PerformanceTests;
using VBox;

namespace BrakeTest
{
    /// <summary>
    /// Makes the tests, opens the main window and, given a samples file on the command line,
    /// starts the VBox with it: each sample goes once to the shared buffer and then to every test.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Bound numbers are shown in the culture that TestSetup reads them back in.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            TestSettings testSettings = (TestSettings)Resources["TestSettings"];
            testSettings.CreateTest();
            VBoxReplay vbox = null;
            if (e.Args.Length > 0)
            {
                vbox = new VBoxReplay(e.Args[0]);
                List<LoggedCANChannels> channels = ((ApplicationSettings)Resources["AppSettings"]).AllCANChannels;
                for (int i = 0; i < vbox.CanChannelNames.Count && i < channels.Count; i++)
                {
                    channels[i].IsBeingSentOverSerial = true;
                    channels[i].NameAndUnits = vbox.CanChannelNames[i];
                }
                vbox.NewSample += (sender, sample) =>
                {
                    lock (testSettings)
                    {
                        PerformanceTest.AddNewData(sample.Data, sample.CanData);
                        foreach (PerformanceTest test in testSettings.Tests)
                            test.ProcessData(sample.Data);
                    }
                };
            }
            new MainWindow().Show();
            if (vbox != null)
                vbox.Start();
        }
    }
}
