/*
 * A WPF user control that pairs a label with an edit box and restricts what can be typed into the
 * box according to the AllowedCharacters mode. The key-down handler filters keystrokes one at a
 * time. The text-changed handler parses the whole text and pulls out-of-range numbers back to
 * MinimumValue or MaximumValue. It then copies the result into the EditText dependency property
 * and re-raises the change as EditTextChanged. Plain-field settings report their changes through
 * PropertyChanged, and lost focus is forwarded as EditTextLostFocus.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
namespace LabelEdit
{
    /// <summary>
    /// Interaction logic for control.xaml
    /// </summary>
    public partial class control : UserControl, INotifyPropertyChanged
    {
        private int maxLength = 0;
        /// <summary>
        /// Minimum and maximum default to the full double range, so the text-changed handler clamps
        /// nothing until a narrower range is set.
        /// </summary>
        private double minimumValue = double.MinValue;
        private double maximumValue = double.MaxValue;
        private double labelMinWidth = 10;
        private double editBoxMaxWidth = double.MaxValue;
        private double editBoxMinWidth;

        /// <summary>
        /// Defaults to RealNumber, so a fresh control filters keys and clamps text as a decimal
        /// number.
        /// </summary>
        private CharactersAllowed _charactersAllowed = CharactersAllowed.RealNumber;
        public control()
        {
            InitializeComponent();
        }

        // EditText Events
        public event System.EventHandler<TextChangedEventArgs> EditTextChanged;
        /// <summary>
        /// Both events are raised with this control as sender, so listeners see the control rather
        /// than the inner TextBox.
        /// </summary>
        public event System.EventHandler<RoutedEventArgs> EditTextLostFocus;

        // Dependency Properties

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(control));

        /// <summary>
        /// The setter notifies on every assignment, even an unchanged value. A binding writes the
        /// dependency property directly and skips this setter, so no PropertyChanged comes from
        /// that path.
        /// </summary>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); OnNotify("LabelText"); }
        }
        /// <summary>
        /// The plain-field properties from here on notify only when the new value differs, so
        /// reassigning the same value raises nothing.
        /// </summary>
        public int MaxLength
        {
            get { return maxLength; }
            set
            {
                if( maxLength != value )
                {
                    maxLength = value;
                    OnNotify("MaxLength");
                }
            }
        }
        public double MinimumValue
        {
            get { return minimumValue; }
            set
            {
                if (minimumValue != value)
                {
                    minimumValue = value;
                    OnNotify("MinimumValue");
                }
            }
        }
        public double MaximumValue
        {
            get { return maximumValue; }
            set
            {
                if (maximumValue != value)
                {
                    maximumValue = value;
                    OnNotify("MaximumValue");
                }
            }
        }

        public double LabelMinWidth
        {
            get { return labelMinWidth; }
            set
            {
                if (labelMinWidth != value)
                {
                    labelMinWidth = value;
                    OnNotify("LabelMinWidth");
                }
            }
        }

        public double EditBoxMaxWidth
        {
            get { return editBoxMaxWidth; }
            set
            {
                if (editBoxMaxWidth != value)
                {
                    editBoxMaxWidth = value;
                    OnNotify("EditBoxMaxWidth");
                }
            }
        }
        public double EditBoxMinWidth
        {
            get { return editBoxMinWidth; }
            set
            {
                if (editBoxMinWidth != value)
                {
                    editBoxMinWidth = value;
                    OnNotify("EditBoxMinWidth");
                }
            }
        }

        /// <summary>
        /// Raises no PropertyChanged; both handlers read it on every event, so a change applies
        /// from the next key or text change.
        /// </summary>
        public CharactersAllowed AllowedCharacters
        {
            get { return _charactersAllowed; }
            set
            {
                _charactersAllowed = value;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnNotify(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        public static readonly DependencyProperty EditTextProperty =
            DependencyProperty.Register("EditText", typeof(string), typeof(control));

        public string EditText
        {
            get { return (string)GetValue(EditTextProperty); }
            set { SetValue(EditTextProperty, value); OnNotify("EditText"); }
        }

        /// <summary>
        /// Validates the whole text after each change, not single keys, so pasted or
        /// programmatically set text is also checked against the range.
        /// </summary>
        private void EditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marking the routed event handled stops it bubbling further; outside code gets
            // EditTextChanged instead.
            e.Handled = true;
            string text = ((TextBox)e.OriginalSource).Text;
            switch (AllowedCharacters)
            {
                case CharactersAllowed.UnsignedInteger:
                case CharactersAllowed.SignedInteger:
                case CharactersAllowed.RealNumber:
                    {
                        double v = 0;
                        // A failed parse, such as empty text or a lone "-", leaves the text
                        // untouched so the user can keep typing.
                        bool result = double.TryParse(((TextBox)e.OriginalSource).Text, out v);
                        if (result == true)
                        {
                            if (AllowedCharacters == CharactersAllowed.RealNumber)
                            {
                                // Example with MinimumValue 0 and MaximumValue 100: typing "150"
                                // replaces the text with "100". Assigning Text raises TextChanged
                                // again, and the nested call sees the in-range value and leaves
                                // it.
                                if (v < MinimumValue) ((TextBox)e.OriginalSource).Text = MinimumValue.ToString();
                                if (v > MaximumValue) ((TextBox)e.OriginalSource).Text = MaximumValue.ToString();
                            }
                            else
                            {
                                // Integer modes write the bound without decimals, using the "0"
                                // format.
                                if (v < MinimumValue) ((TextBox)e.OriginalSource).Text = MinimumValue.ToString("0");
                                if (v > MaximumValue) ((TextBox)e.OriginalSource).Text = MaximumValue.ToString("0");
                            }
                        }
                    }
                    break;

                case CharactersAllowed.SignedIntegerHex:
                    {
                        int v = 0;
                        if (text != string.Empty)
                        {
                            // Strips everything up to and including the first x or X, so "0x1F"
                            // becomes "1F" before parsing.
                            int pos = text.ToUpper().IndexOf("X");
                            if (pos != -1)
                            {
                                text = text.Remove(0, pos + 1);
                            }
                            // If parsing fails, v stays 0, so "0x" or empty text is compared as
                            // zero; with MinimumValue 16 the text becomes "0x10".
                            if (text != string.Empty) int.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out v);
                        }
                        if (v < MinimumValue)
                        {
                            // X2 pads to at least two uppercase hex digits, so MaximumValue 255
                            // gives "0xFF" and MinimumValue 1 gives "0x01".
                            string hex = ((long)MinimumValue).ToString("X2");
                            ((TextBox)e.OriginalSource).Text = string.Format("0x{0}", hex);
                        }
                        if (v > MaximumValue)
                        {
                            string hex = ((long)MaximumValue).ToString("X2");
                            ((TextBox)e.OriginalSource).Text = string.Format("0x{0}", hex);
                        }
                    }
                    break;
                case CharactersAllowed.UnsignedIntegerHex:
                    {
                        // Same steps as the signed branch, but parsed as uint; digits beyond the
                        // uint range fail to parse and leave v at 0.
                        uint v = 0;
                        if (text != string.Empty)
                        {
                            int pos = text.ToUpper().IndexOf("X");
                            if (pos != -1)
                            {
                                text = text.Remove(0, pos + 1);
                            }
                            if (text != string.Empty) uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out v);
                        }
                        if (v < MinimumValue)
                        {
                            string hex = ((long)MinimumValue).ToString("X2");
                            ((TextBox)e.OriginalSource).Text = string.Format("0x{0}", hex);
                        }
                        if (v > MaximumValue)
                        {
                            string hex = ((long)MaximumValue).ToString("X2");
                            ((TextBox)e.OriginalSource).Text = string.Format("0x{0}", hex);
                        }
                    }
                    break;
            }
            // EditText mirrors the box after any clamping, so it never holds the rejected
            // out-of-range value.
            EditText = ((TextBox)e.OriginalSource).Text;
            if (EditTextChanged != null) EditTextChanged(this, e);

        }

        /// <summary>
        /// Works as a veto filter: each key starts rejected and the rules below re-accept it, so a
        /// later rule can override an earlier one.
        /// </summary>
        private void EditTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool isShiftPressed = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
            // In All mode every key passes untouched.
            if ( AllowedCharacters != CharactersAllowed.All )
            {
                e.Handled = true;
                if (e.Key == Key.Back || e.Key == Key.Delete) e.Handled = false;
                // Home, End, Left and Right stay handled, so the caret is moved here by hand and
                // kept within 0 to the text length.
                if (e.Key == Key.Home) EditTextBox.SelectionStart = 0;
                if (e.Key == Key.End) EditTextBox.SelectionStart = EditTextBox.Text.Length;
                if (e.Key == Key.Left)
                {
                    if (EditTextBox.SelectionStart > 0) EditTextBox.SelectionStart -= 1;
                }
                if (e.Key == Key.Right)
                {
                    if (EditTextBox.SelectionStart < EditTextBox.Text.Length) EditTextBox.SelectionStart += 1;
                }
                //Allow all Numeric Characters
                if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9)) e.Handled = false;

                //Allow only 1 - (Minus Character) and only at the beginning
                if (e.Key == Key.OemMinus || (e.Key == Key.OemPlus && isShiftPressed) || e.Key == Key.Subtract || e.Key == Key.Add)
                {
                    // A sign is accepted in every mode except UnsignedInteger, only at caret 0 and
                    // only when neither sign is already present; with "-5" a second minus is
                    // rejected.
                    if (AllowedCharacters != CharactersAllowed.UnsignedInteger)
                    {
                        if (EditTextBox.SelectionStart == 0 && EditTextBox.Text.IndexOf('-') == -1 && EditTextBox.Text.IndexOf('+') == -1)
                        {
                            e.Handled = false;
                        }
                    }
                }
                // FileName mode clears Handled for every key, overriding the digit and sign rules
                // above, then rejects only the keys listed here.
                if (AllowedCharacters == CharactersAllowed.FileName)
                {
                    e.Handled = false;
                    if ((e.Key == Key.Oem5) // \
                        || (e.Key == Key.Oem2) // /
                        || (e.Key == Key.Divide)
                        || (e.Key == Key.Multiply)
                        || (e.Key == Key.Oem2) // ?
                        || (e.Key == Key.OemComma) // ,
                        || (e.Key == Key.OemPeriod) // .
                        || (e.Key == Key.Oem5) // |
                        )
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        // Shift together with 2 or 8 is also rejected.
                        if (isShiftPressed && (e.Key == Key.D2 || e.Key == Key.D8))e.Handled = true;
                    }
                }

                if (AllowedCharacters == CharactersAllowed.SignedIntegerHex || AllowedCharacters == CharactersAllowed.UnsignedIntegerHex)
                {
                    // Looks for a lowercase x first, then an uppercase X.
                    int positionOfX = EditTextBox.Text.IndexOf('x');
                    if (positionOfX == -1) positionOfX = EditTextBox.Text.IndexOf('X');

                    if (e.Key >= Key.A && e.Key <= Key.F)
                    {
                        // A to F are accepted only after the x. Without an x, positionOfX is -1
                        // and any caret position passes. In "0x1" with the caret at 1, before the
                        // x, "B" is rejected.
                        if (EditTextBox.SelectionStart > positionOfX)
                            e.Handled = false;
                    }
                    if (e.Key == Key.X)
                    {
                        if (positionOfX == -1)
                        {
                            // An x is accepted only when none exists yet, and only at the start or
                            // directly after a leading 0.
                            if (EditTextBox.SelectionStart == 0 || (EditTextBox.SelectionStart == 1 && EditTextBox.Text.IndexOf('0') == 0)) //We only allow one 'x' and only in the second characterposition
                            {
                                e.Handled = false;
                            }
                        }
                    }
                }


                //Allow only ONE decimal seperator ('.' or ',')
                if (
                    ((System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0] == '.') && (e.Key == Key.Decimal || e.Key == Key.OemPeriod)) || // if culture is '.' and key is '.'
                    ((System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0] == ',') && (e.Key == Key.OemComma)) // if culture is ',' and key is ','
                    )
                {
                    // Only RealNumber accepts a separator, and only one. The key must match the
                    // first character of the current culture's decimal separator; with ',' the
                    // comma key is accepted once and the period key never.
                    if (AllowedCharacters == CharactersAllowed.RealNumber)
                    {
                        if (EditTextBox.Text.IndexOf(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]) == -1)
                        {
                            e.Handled = false;
                        }
                    }
                }
            }

        }



        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stops the routed event from bubbling and re-raises it as EditTextLostFocus from the
            // control.
            e.Handled = true;
            if (EditTextLostFocus != null) EditTextLostFocus(this, e);
        }
    }
}
