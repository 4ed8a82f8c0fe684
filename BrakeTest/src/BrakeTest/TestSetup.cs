/*
 * Backs the test setup screen. It reads the shared TestSettings and CAN channels from the
 * application resources, and keeps the MFDD value type and trigger choices in its own properties,
 * so toggling them changes nothing until Update. Update parses all 22 texts first and writes
 * settings only when every one is valid, so a bad entry leaves the stored settings whole. It does
 * not rebuild the tests: their speeds and MFDD values apply when CreateTest next runs, while the
 * live graph reads the smoothing values on each sample.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Melmevo.PerformanceTests;

namespace BrakeTest
{
    /// <summary>
    /// The model of the test setup screen: its boxes show the stored settings, and Update stores
    /// what was typed once every value is accepted.
    /// </summary>
    public class TestSetup
    {
        /// <summary>
        /// Copies the three choices rather than binding them, so they reach TestSettings only
        /// through Update.
        /// </summary>
        public TestSetup()
        {
            Settings = (TestSettings)Application.Current.Resources["TestSettings"];
            CANChannels = ((ApplicationSettings)Application.Current.Resources["AppSettings"]).AllCANChannels;
            MFDDUsePercent = Settings.MFDDStartEndValueType == PerformanceTest.MFDDStartEndValueTypes.Percent;
            UseHardwareTrigger = Settings.CentrelineDeviation.UseHardwareTrigger;
            UseSoftwareTrigger = Settings.CentrelineDeviation.UseSoftwareTrigger;
        }

        public TestSettings Settings { get; private set; }
        public List<LoggedCANChannels> CANChannels { get; private set; }

        public bool MFDDUsePercent { get; set; }
        /// <summary>
        /// The inverse of MFDDUsePercent, so the speed and percent choices can both bind to one
        /// flag.
        /// </summary>
        public bool MFDDUseSpeed
        {
            get { return !MFDDUsePercent; }
            set { MFDDUsePercent = !value; }
        }
        public bool UseHardwareTrigger { get; set; }
        public bool UseSoftwareTrigger { get; set; }

        /// <summary>
        /// Stores the values in TestSettings and returns true when each is a number, not negative
        /// (whole for the smoothing and decimal places); otherwise stores nothing and returns false.
        /// </summary>
        public bool Update(string startSpeed, string endSpeed, string minimumTriggerSpeed, string correctedDistanceStartSpeed,
            string mfddStartPercent, string mfddEndPercent, string mfddStartSpeed, string mfddEndSpeed, string latAccSmooth, string longAccSmooth,
            string speedSmooth, string can1Smooth, string can2Smooth, string can3Smooth, string can4Smooth, string can1DecimalPlaces,
            string can2DecimalPlaces, string can3DecimalPlaces, string can4DecimalPlaces,
            string fullPeriodDuration, string fullPeriodStdDevMax, string stdDevWarningThreshold)
        {
            // values and whole are filled by index from valueTexts and wholeTexts, and the
            // assignments below depend on that order.
            double[] values = new double[11];
            uint[] whole = new uint[11];
            string[] valueTexts = { startSpeed, endSpeed, minimumTriggerSpeed, correctedDistanceStartSpeed, mfddStartPercent, mfddEndPercent,
                mfddStartSpeed, mfddEndSpeed, fullPeriodDuration, fullPeriodStdDevMax, stdDevWarningThreshold };
            string[] wholeTexts = { latAccSmooth, longAccSmooth, speedSmooth, can1Smooth, can2Smooth, can3Smooth, can4Smooth,
                can1DecimalPlaces, can2DecimalPlaces, can3DecimalPlaces, can4DecimalPlaces };
            for (int i = 0; i < values.Length; i++)
            {
                // Float accepts a sign, a decimal point, an exponent and surrounding spaces in the
                // current culture, but no group separators. A negative result fails, so -5 is
                // refused even though it parses.
                if (!double.TryParse(valueTexts[i], NumberStyles.Float, CultureInfo.CurrentCulture, out values[i]) || values[i] < 0)
                    return false;
            }
            for (int i = 0; i < whole.Length; i++)
            {
                // None allows digits only: " 2", "+2", "2.0" and values above uint.MaxValue all
                // fail.
                if (!uint.TryParse(wholeTexts[i], NumberStyles.None, CultureInfo.CurrentCulture, out whole[i]))
                    return false;
            }
            Settings.StartSpeed_Kmh = values[0];
            Settings.EndSpeed_Kmh = values[1];
            Settings.MinimumTriggerSpeed_Kmh = values[2];
            Settings.CorrectedDistanceStartSpeed_Kmh = values[3];
            Settings.MFDDStartPercent = values[4];
            Settings.MFDDEndPercent = values[5];
            Settings.MFDDStartSpeed_Kmh = values[6];
            Settings.MFDDEndSpeed_Kmh = values[7];
            Settings.CentrelineDeviation.FullPeriodDuration = values[8];
            Settings.CentrelineDeviation.FullPeriodStdDevMax = values[9];
            Settings.CentrelineDeviation.StdDevWarningThreshold = values[10];
            Settings.LatAccSmoothing = whole[0];
            Settings.LongAccSmoothing = whole[1];
            Settings.SpeedSmoothing = whole[2];
            // whole[3..6] are the smoothing and whole[7..10] the decimal places of CAN1 to CAN4;
            // CANChannels holds the four channels that ApplicationSettings creates.
            for (int channel = 0; channel < 4; channel++)
            {
                CANChannels[channel].Smoothing = whole[3 + channel];
                CANChannels[channel].DecimalPlaces = whole[7 + channel];
            }
            Settings.MFDDStartEndValueType = MFDDUsePercent ? PerformanceTest.MFDDStartEndValueTypes.Percent : PerformanceTest.MFDDStartEndValueTypes.Speed;
            Settings.CentrelineDeviation.UseHardwareTrigger = UseHardwareTrigger;
            Settings.CentrelineDeviation.UseSoftwareTrigger = UseSoftwareTrigger;
            return true;
        }
    }
}
