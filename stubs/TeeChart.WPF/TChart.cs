// Stand-in for the commercial TeeChart WPF chart control, which no package registry serves: only
// the members this program calls. It holds each series' points and draws them plainly (bars and
// lines with a header, value marks and a legend) in OnRender.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Steema.TeeChart.WPF.Styles;

namespace Steema.TeeChart.WPF
{
    public enum PanelMarginUnits
    {
        Percent,
        Pixels,
    }

    public class Legend
    {
        public bool Visible { get; set; } = true;
    }

    public class Header
    {
        public string Text { get; set; } = string.Empty;
    }

    public class Panel
    {
        public PanelMarginUnits MarginUnits { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
    }

    public class Axis
    {
        public bool AutomaticMaximum { get; set; } = true;
        public bool AutomaticMinimum { get; set; } = true;
        public double Maximum { get; set; }
        public double Minimum { get; set; }

        public void SetMinMax(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            AutomaticMinimum = AutomaticMaximum = false;
        }

        /// <summary>
        /// The range drawn: the data's own where automatic, else the set limit.
        /// </summary>
        internal void Range(double dataMinimum, double dataMaximum, out double minimum, out double maximum)
        {
            minimum = AutomaticMinimum ? dataMinimum : Minimum;
            maximum = AutomaticMaximum ? dataMaximum : Maximum;
            if (maximum <= minimum)
                maximum = minimum + 1;
        }
    }

    public class Axes
    {
        public Axis Left { get; } = new Axis();
        public Axis Right { get; } = new Axis();
        public Axis Bottom { get; } = new Axis();
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly TChart chart;

        internal SeriesCollection(TChart chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Chart = chart;
            base.InsertItem(index, item);
            chart.InvalidateVisual();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            chart.InvalidateVisual();
        }
    }

    public class TChart : FrameworkElement
    {
        public Legend Legend { get; } = new Legend();
        public Header Header { get; } = new Header();
        public Panel Panel { get; } = new Panel();
        public Axes Axes { get; } = new Axes();
        public SeriesCollection Series { get; }

        public TChart()
        {
            Series = new SeriesCollection(this);
        }

        public override void EndInit()
        {
            base.EndInit();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth, height = ActualHeight;
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            double scaleX = Panel.MarginUnits == PanelMarginUnits.Pixels ? 1 : width / 100;
            double scaleY = Panel.MarginUnits == PanelMarginUnits.Pixels ? 1 : height / 100;
            FormattedText header = Text(Header.Text, 14);
            double top = Panel.MarginTop * scaleY;
            dc.DrawText(header, new Point((width - header.Width) / 2, top));
            Rect plot = new Rect(Panel.MarginLeft * scaleX + 40, top + header.Height + 4,
                Math.Max(1, width - (Panel.MarginLeft + Panel.MarginRight) * scaleX - 80),
                Math.Max(1, height - top - header.Height - 4 - Panel.MarginBottom * scaleY - 20));
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), plot);

            var points = Series.SelectMany(s => s.Points).ToList();
            if (points.Count == 0)
                return;
            bool bars = Series.Any(s => s is Bar3D);
            double xMinimum, xMaximum;
            Axes.Bottom.Range(points.Min(p => p.X) - (bars ? 0.5 : 0), points.Max(p => p.X) + (bars ? 0.5 : 0), out xMinimum, out xMaximum);
            // This stub writes only the minimum and maximum on the bottom axis, whereas TeeChart
            // labels its axes at regular steps with ticks.
            dc.DrawText(Text(xMinimum.ToString("0.##"), 10), new Point(plot.Left, plot.Bottom + 2));
            FormattedText xLabel = Text(xMaximum.ToString("0.##"), 10);
            dc.DrawText(xLabel, new Point(plot.Right - xLabel.Width, plot.Bottom + 2));

            dc.PushClip(new RectangleGeometry(plot));
            foreach (VerticalAxis side in new[] { VerticalAxis.Left, VerticalAxis.Right })
            {
                var onAxis = Series.Where(s => s.VertAxis == side && s.Points.Count > 0).ToList();
                if (onAxis.Count == 0)
                    continue;
                double yMinimum, yMaximum;
                var ys = onAxis.SelectMany(s => s.Points).Select(p => p.Y).ToList();
                (side == VerticalAxis.Left ? Axes.Left : Axes.Right).Range(Math.Min(bars ? 0 : ys.Min(), ys.Min()), ys.Max(), out yMinimum, out yMaximum);
                Func<double, double> toX = x => plot.Left + (x - xMinimum) / (xMaximum - xMinimum) * plot.Width;
                Func<double, double> toY = y => plot.Bottom - (y - yMinimum) / (yMaximum - yMinimum) * plot.Height;
                dc.Pop();
                double labelX = side == VerticalAxis.Left ? plot.Left - 38 : plot.Right + 2;
                dc.DrawText(Text(yMaximum.ToString("0.##"), 10), new Point(labelX, plot.Top));
                dc.DrawText(Text(yMinimum.ToString("0.##"), 10), new Point(labelX, plot.Bottom - 12));
                dc.PushClip(new RectangleGeometry(plot));
                foreach (Series series in onAxis)
                {
                    Brush brush = new SolidColorBrush(series.Color);
                    Pen pen = new Pen(brush, 1.5);
                    Bar3D bar = series as Bar3D;
                    double barWidth = plot.Width / (xMaximum - xMinimum) * 0.6;
                    for (int i = 0; i < series.Points.Count; i++)
                    {
                        Point p = series.Points[i];
                        if (bar != null)
                        {
                            Rect r = new Rect(new Point(toX(p.X) - barWidth / 2, toY(p.Y)), new Point(toX(p.X) + barWidth / 2, toY(Math.Max(0, yMinimum))));
                            // ColorEach here cycles a fixed list of six colours by point index, so
                            // the seventh bar reuses red. TeeChart takes each point's colour from
                            // the chart's palette.
                            dc.DrawRectangle(bar.ColorEach ? new SolidColorBrush(Palette[i % Palette.Length]) : brush, null, r);
                            if (bar.Marks.Visible)
                                dc.DrawText(Text(p.Y.ToString("0.##"), 10), new Point(r.Left, r.Top - 13));
                        }
                        else if (i > 0)
                            dc.DrawLine(pen, new Point(toX(series.Points[i - 1].X), toY(series.Points[i - 1].Y)), new Point(toX(p.X), toY(p.Y)));
                    }
                }
            }
            dc.Pop();

            if (Legend.Visible)
            {
                double y = plot.Top + 2;
                foreach (Series series in Series)
                {
                    FormattedText title = Text(series.Title, 10);
                    title.SetForegroundBrush(new SolidColorBrush(series.Color));
                    // The legend lists each series title in the series colour with no symbol
                    // beside it, whereas TeeChart draws a colour symbol next to each entry.
                    dc.DrawText(title, new Point(plot.Right - title.Width - 4, y));
                    y += title.Height;
                }
            }
        }

        private static readonly Color[] Palette = { Colors.Red, Colors.Green, Colors.Blue, Colors.Orange, Colors.Purple, Colors.Teal };

        private FormattedText Text(string text, double size)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
