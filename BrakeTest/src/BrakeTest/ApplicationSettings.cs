using System.Collections.Generic;
using System.Windows.Media;

namespace BrakeTest
{
    public enum Mode
    {
        BrakeTest = 0,
        CentrelineDeviation,
    }

    /// <summary>
    /// What the application is doing now: the mode, the result picked in the list and the four
    /// CAN channels the logger may send.
    /// </summary>
    public class ApplicationSettings
    {
        public Mode Mode { get; set; }

        public TestResults SelectedResult { get; set; }

        private readonly List<LoggedCANChannels> allCANChannels = new List<LoggedCANChannels>
        {
            new LoggedCANChannels("CAN1", Colors.Purple),
            new LoggedCANChannels("CAN2", Colors.Teal),
            new LoggedCANChannels("CAN3", Colors.Brown),
            new LoggedCANChannels("CAN4", Colors.Olive),
        };
        public List<LoggedCANChannels> AllCANChannels
        {
            get { return allCANChannels; }
        }
    }

    /// <summary>
    /// One CAN channel of the logger: whether it is sent, where the live graph shows it, and how
    /// it is smoothed and rounded there.
    /// </summary>
    public class LoggedCANChannels
    {
        public enum CurrentGraphAxis
        {
            None,
            Left,
            Right,
        }

        public LoggedCANChannels(string NameAndUnits, Color Colour)
        {
            this.NameAndUnits = NameAndUnits;
            this.Colour = Colour;
        }

        public bool IsBeingSentOverSerial { get; set; }
        public CurrentGraphAxis Axis { get; set; }
        public string NameAndUnits { get; set; }
        public Color Colour { get; set; }
        public uint Smoothing { get; set; }
        public uint DecimalPlaces { get; set; } = 2;
    }
}
