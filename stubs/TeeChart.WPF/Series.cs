// Stand-in for the commercial TeeChart WPF series styles (see TChart.cs): the series hold their
// points and the chart draws them.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Steema.TeeChart.WPF.Styles
{
    public enum VerticalAxis
    {
        Left,
        Right,
    }

    public abstract class Series
    {
        internal TChart Chart { get; set; }
        internal List<Point> Points { get; } = new List<Point>();

        /// <summary>
        /// Every series starts red in this stub, whereas TeeChart gives each new series its own
        /// colour from the chart's palette.
        /// </summary>
        public Color Color { get; set; } = Colors.Red;
        public string Title { get; set; } = string.Empty;
        public VerticalAxis VertAxis { get; set; }

        public void Add(double x, double y)
        {
            Points.Add(new Point(x, y));
            if (Chart != null)
                Chart.InvalidateVisual();
        }

        public void Clear()
        {
            Points.Clear();
            if (Chart != null)
                Chart.InvalidateVisual();
        }
    }

    public class Marks
    {
        public bool Visible { get; set; } = true;
    }

    public class Bar3D : Series
    {
        public bool ColorEach { get; set; }
        public Marks Marks { get; } = new Marks();
    }

    public class Line : Series
    {
    }
}
