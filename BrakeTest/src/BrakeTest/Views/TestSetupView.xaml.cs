using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace BrakeTest.Views
{
    /// <summary>
    /// Interaction logic for TestSetupView.xaml
    /// </summary>
    public partial class TestSetupView : UserControl
    {
        #region Constructor

        public TestSetupView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Check to see if the entered key is numeric
        /// </summary>
        /// <param name="sender">The text box that received the key</param>
        /// <param name="e">The key that was pressed</param>
        /// <returns>true to indicate that the key is not numeric, false otherwise</returns>
        public static bool CheckForNumericKeyPress(TextBox sender, KeyEventArgs e)
        {         
            // Digits from either the top row or the number pad fall through with false, so they
            // always reach the text box.
            bool isHandled = false;
          
            //Check for non-numeric keys on both the main keyboard and numeric pad
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
            {
                // Editing and cursor keys and Tab pass so a value can be corrected and left; every
                // other non-digit key is blocked unless the separator check below lets it through.
                if ((e.Key != Key.Home) && (e.Key != Key.End) && (e.Key != Key.Delete) && (e.Key != Key.Back) &&
                    (e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.Tab))
                {
                    isHandled = true;

                    //Accept the decimal point (multiple decimal places are not allowed unless integer only)
                    if ((string)sender.Tag != "Integer" && ((Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0] == '.' && (e.Key == Key.Decimal || e.Key == Key.OemPeriod)) ||
                        (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0] == ',' && e.Key == Key.OemComma)))
                    {
                        // A separator key is let through only while the text has none yet, so a
                        // second separator is blocked. With "12.5" a further '.' is rejected; with
                        // "12" it is accepted.
                        isHandled = sender.Text.IndexOf(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]) != -1;
                    }
                }
            }

            // True means the key is swallowed.
            return isHandled;
        }

        /// <summary>
        /// Event handler for a key being pressed in a text box
        /// </summary>
        /// <param name="sender">The object that has sent the event</param>
        /// <param name="e">The key that was pressed</param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled in the preview stage stops the key before the text box inserts it,
            // which is why this runs on PreviewKeyDown rather than KeyDown.
            e.Handled = CheckForNumericKeyPress((TextBox)sender, e);
        }

        /// <summary>
        /// Event handler for clicking on the cancel button
        /// </summary>
        /// <param name="sender">The object that has sent the event</param>
        /// <param name="e">Event arguments</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            //Set the data context to null to stop the settings being displayed and stop it from updating every second
            DataContext = null;
        }

        /// <summary>
        /// Event handler for clicking on the OK button
        /// </summary>
        /// <param name="sender">The object that has sent the event</param>
        /// <param name="e">Event arguments</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The test is created and the screen cleared only when Update returns true; on false
            // the screen stays open with the entered text so it can be corrected.
            if (((TestSetup)DataContext).Update(StartSpeed_Edit.Text, EndSpeed_Edit.Text, MinimumTriggerSpeed_Edit.Text, CorrectedDistanceStartSpeed_Edit.Text,
                MFDDStartPercent_Edit.Text, MFDDEndPercent_Edit.Text, MFDDStartSpeed_Edit.Text, MFDDEndSpeed_Edit.Text, LatAccSmoothText.Text, LongAccSmoothText.Text,
                SpeedSmoothText.Text, CAN1SmoothText.Text, CAN2SmoothText.Text, CAN3SmoothText.Text, CAN4SmoothText.Text, CAN1DecimalPlacesText.Text,
                CAN2DecimalPlacesText.Text, CAN3DecimalPlacesText.Text, CAN4DecimalPlacesText.Text, 
                FullPeriodDurationEdit.Text, FullPeriodStdDevMaxEdit.Text, StdDevWarningThresholdEdit.Text))
            {
                ((TestSettings)(Application.Current.Resources["TestSettings"])).CreateTest();

                //Set the data context to null to stop the settings being displayed and stop it from updating every second
                DataContext = null;
            }
        }

        #endregion
    }
}
