/*
 * Plots speed, lateral and longitudinal acceleration and CAN channels against time as the
 * performance tests process samples. The constructor puts the chart in the resources, lets
 * CurrentGraphSettings build the series from it, then subscribes to
 * PerformanceTest.DataBeingProcessed. Plot smooths each value with state kept across samples,
 * matches values to series by title, and scrolls the time axis to show the last TimeBase seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.PerformanceTests;
using Steema.TeeChart.WPF.Styles;

namespace BrakeTest
{
    /// <summary>
    /// The live graph: plots each sample being processed on the series that CurrentGraphSettings
    /// set up, and starts again when the speed falls below the reset speed.
    /// </summary>
    public partial class CurrentGraphView : UserControl
    {
        /// <summary>
        /// Smoothing state per quantity, kept between samples and reset together when the graph
        /// restarts; can[i] pairs with the i-th CAN channel and the i-th CAN value.
        /// </summary>
        private readonly SmoothedData speed = new SmoothedData(), latAcc = new SmoothedData(), longAcc = new SmoothedData();
        private readonly SmoothedData[] can = { new SmoothedData(), new SmoothedData(), new SmoothedData(), new SmoothedData() };
        private double? startTime;
        /// <summary>
        /// NaN, so the first sample never matches it, since NaN equals nothing.
        /// </summary>
        private double lastTime = double.NaN;
        private double lastSpeed;

        public CurrentGraphView()
        {
            InitializeComponent();
            // Must come before SetupChart, which fetches the chart by this resource key.
            App.Current.Resources.Add("CurrentGraphChart", LiveChart);
            CurrentGraphSettings settings = (CurrentGraphSettings)App.Current.Resources["CurrentGraphSettings"];
            settings.UpdateGraphCanChannels();
            settings.SetupChart();
            // Queued on the control's dispatcher, so the chart is only changed on the UI thread,
            // whatever thread raises the event.
            PerformanceTest.DataBeingProcessed += (sender, e) => Dispatcher.BeginInvoke(new Action(() => Plot(e.Data, e.CanData)));
        }

        private void Plot(VBoxData data, List<CanChannel> canData)
        {
            // Every test raises the event for the same sample, so each sample is plotted once.
            if (data.UtcTime == lastTime)
                return;
            lastTime = data.UtcTime;
            CurrentGraphSettings settings = (CurrentGraphSettings)App.Current.Resources["CurrentGraphSettings"];
            TestSettings testSettings = (TestSettings)App.Current.Resources["TestSettings"];
            // Restarts only on a downward crossing. With ResetSpeed_Kmh at 5, a sample at 6 km/h
            // followed by one at 4 km/h clears the graph. A following 3 does not, because
            // lastSpeed is then 4.
            if (data.SpeedKilometresPerHour < settings.ResetSpeed_Kmh && lastSpeed >= settings.ResetSpeed_Kmh)
            {
                foreach (Series series in LiveChart.Series)
                    series.Clear();
                foreach (SmoothedData smoothed in new[] { speed, latAcc, longAcc, can[0], can[1], can[2], can[3] })
                    smoothed.Reset();
                startTime = null;
            }
            lastSpeed = data.SpeedKilometresPerHour;
            if (startTime == null)
                startTime = data.UtcTime;
            double time = data.UtcTime - startTime.Value;

            double distanceMultiplier, speedMultiplier, accelerationMultiplier;
            Helper.GetMultipliers(out distanceMultiplier, out speedMultiplier, out accelerationMultiplier);
            Dictionary<string, double> values = new Dictionary<string, double>
            {
                { CurrentGraphSettings.Speed, Smooth(speed, testSettings.SpeedSmoothing, data.SpeedKilometresPerHour) * speedMultiplier },
                { CurrentGraphSettings.LatAcc, Smooth(latAcc, testSettings.LatAccSmoothing, data.LateralAccelerationG) * accelerationMultiplier },
                { CurrentGraphSettings.LongAcc, Smooth(longAcc, testSettings.LongAccSmoothing, data.LongitudinalAccelerationG) * accelerationMultiplier },
            };
            List<LoggedCANChannels> channels = ((ApplicationSettings)App.Current.Resources["AppSettings"]).AllCANChannels;
            // CAN values are keyed by NameAndUnits, the titles SetupChart gave their series. They
            // are rounded to the channel's decimal places and, unlike speed and acceleration, get
            // no unit multiplier.
            for (int i = 0; canData != null && i < canData.Count && i < channels.Count; i++)
                values[channels[i].NameAndUnits] = Maths.Round(Smooth(can[i], channels[i].Smoothing, canData[i].Value), channels[i].DecimalPlaces);

            foreach (Series series in LiveChart.Series)
            {
                double value;
                if (values.TryGetValue(series.Title, out value))
                    series.Add(time, value);
            }
            // With TimeBase 20 the axis shows 0–20 s until time passes 20, then scrolls: at 35 s
            // it shows 15–35 s.
            LiveChart.Axes.Bottom.SetMinMax(Math.Max(0, time - settings.TimeBase), Math.Max(settings.TimeBase, time));
        }

        /// <summary>
        /// Smooths by the setup's smoothing; a changed setting starts the smoothing afresh.
        /// </summary>
        private static double Smooth(SmoothedData smoothed, uint smoothBy, double raw)
        {
            smoothed.smoothBy = smoothBy;
            smoothed.SmoothedValue = smoothBy;
            return smoothed.GetSmoothedValue(raw);
        }
    }
}
