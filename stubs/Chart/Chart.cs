// Stand-in for System.Windows.Forms.DataVisualization.Charting: Mono's copy throws
// NotImplementedException on Points.AddXY, Series.Add and ChartAreas.Add. Only the members
// fae_tool calls. The chart paints its first chart area: the axes with their titles and
// min/max labels, and every point of every enabled series as a small marker.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
    // Every series is drawn as points, whatever its chart type.
    public enum SeriesChartType { Point }

    public class Chart : Control
    {
        private const int MarkerSize = 5;

        public Chart()
        {
            Series = new SeriesCollection(this);
            ChartAreas = new ChartAreaCollection(this);
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        public SeriesCollection Series { get; }

        public ChartAreaCollection ChartAreas { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
                return;
            Axis axisX = ChartAreas[0].AxisX;
            Axis axisY = ChartAreas[0].AxisY;
            double xMin, xMax, yMin, yMax;
            GetRange(axisX, true, out xMin, out xMax);
            GetRange(axisY, false, out yMin, out yMax);

            Graphics g = e.Graphics;
            string yMinText = Label(yMin), yMaxText = Label(yMax);
            int lineHeight = Font.Height;
            int labelWidth = (int)Math.Ceiling(Math.Max(g.MeasureString(yMinText, Font).Width, g.MeasureString(yMaxText, Font).Width));
            int left = 8 + lineHeight + 4 + labelWidth + 4;
            var plot = new Rectangle(left, lineHeight, Width - left - 15, Height - 3 * lineHeight - 10);
            if (plot.Width <= 0 || plot.Height <= 0)
                return;

            using (var pen = new Pen(ForeColor))
            using (var brush = new SolidBrush(ForeColor))
            {
                g.DrawLine(pen, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(pen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);

                string xMaxText = Label(xMax);
                g.DrawString(Label(xMin), Font, brush, plot.Left, plot.Bottom + 3);
                g.DrawString(xMaxText, Font, brush, plot.Right - g.MeasureString(xMaxText, Font).Width, plot.Bottom + 3);
                g.DrawString(yMaxText, Font, brush, plot.Left - 4 - g.MeasureString(yMaxText, Font).Width, plot.Top);
                g.DrawString(yMinText, Font, brush, plot.Left - 4 - g.MeasureString(yMinText, Font).Width, plot.Bottom - lineHeight);

                SizeF size = g.MeasureString(axisX.Title, Font);
                g.DrawString(axisX.Title, Font, brush, plot.Left + (plot.Width - size.Width) / 2, plot.Bottom + 6 + lineHeight);
                size = g.MeasureString(axisY.Title, Font);
                Drawing.Drawing2D.GraphicsState state = g.Save();
                g.TranslateTransform(6, plot.Top + (plot.Height + size.Width) / 2);
                g.RotateTransform(-90);
                g.DrawString(axisY.Title, Font, brush, 0, 0);
                g.Restore(state);
            }

            for (int s = 0; s < Series.Count; s++)
            {
                Series series = Series[s];
                if (!series.Enabled)
                    continue;
                // A series with no color is drawn in ForeColor; the library instead gives it a
                // color from the chart's palette.
                using (var brush = new SolidBrush(series.Color.IsEmpty ? ForeColor : series.Color))
                {
                    for (int i = 0; i < series.Points.Count; i++)
                    {
                        // Only YValues[0] is drawn, and a point outside the axis range is skipped
                        // rather than clipped at the edge.
                        double x = series.Points[i].XValue, y = series.Points[i].YValues[0];
                        if (x < xMin || x > xMax || y < yMin || y > yMax)
                            continue;
                        float px = plot.Left + (float)((x - xMin) / (xMax - xMin) * plot.Width);
                        float py = plot.Bottom - (float)((y - yMin) / (yMax - yMin) * plot.Height);
                        g.FillEllipse(brush, px - MarkerSize / 2f, py - MarkerSize / 2f, MarkerSize, MarkerSize);
                    }
                }
            }
        }

        // The axis Minimum and Maximum, each taken from the enabled series' points when NaN.
        private void GetRange(Axis axis, bool isX, out double min, out double max)
        {
            double dataMin = double.PositiveInfinity, dataMax = double.NegativeInfinity;
            for (int s = 0; s < Series.Count; s++)
            {
                if (!Series[s].Enabled)
                    continue;
                DataPointCollection points = Series[s].Points;
                for (int i = 0; i < points.Count; i++)
                {
                    double value = isX ? points[i].XValue : points[i].YValues[0];
                    dataMin = Math.Min(dataMin, value);
                    dataMax = Math.Max(dataMax, value);
                }
            }
            if (dataMin > dataMax)
            {
                dataMin = 0;
                dataMax = 1;
            }
            // The automatic range is exactly the data minimum and maximum, or 0 to 1 with no
            // points; the library instead rounds its automatic range out to round interval values.
            min = double.IsNaN(axis.Minimum) ? dataMin : axis.Minimum;
            max = double.IsNaN(axis.Maximum) ? dataMax : axis.Maximum;
            if (max <= min)
                max = min + 1;
        }

        private static string Label(double value) => value.ToString("G6", CultureInfo.CurrentCulture);
    }

    // Adding points to a series already in a chart repaints the chart.
    public class Series
    {
        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public Color Color { get; set; }

        /// <summary>
        /// Stored but never read; the library draws each chart type differently and gives a new
        /// Series the Column type.
        /// </summary>
        public SeriesChartType ChartType { get; set; }

        public bool Enabled { get; set; } = true;

        public DataPointCollection Points { get; }

        // The chart the series was added to; null before that.
        internal Chart Chart { get; set; }
    }

    public class DataPoint
    {
        internal DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }

        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }

    public class DataPointCollection
    {
        private readonly Series series;
        private readonly List<DataPoint> points = new List<DataPoint>();

        internal DataPointCollection(Series series)
        {
            this.series = series;
        }

        public int Count => points.Count;

        public DataPoint this[int index] => points[index];

        public void AddXY(double x, double y)
        {
            points.Add(new DataPoint(x, y));
            series.Chart?.Invalidate();
        }
    }

    // The chart's two collections: adding or clearing repaints the chart.
    public class ChartElementCollection<T>
    {
        private readonly List<T> items = new List<T>();

        internal ChartElementCollection(Chart chart)
        {
            Chart = chart;
        }

        public int Count => items.Count;

        public T this[int index] => items[index];

        internal Chart Chart { get; }

        public void Clear()
        {
            items.Clear();
            Chart.Invalidate();
        }

        internal void AddItem(T item)
        {
            items.Add(item);
            Chart.Invalidate();
        }
    }

    public class SeriesCollection : ChartElementCollection<Series>
    {
        internal SeriesCollection(Chart chart) : base(chart)
        {
        }

        public void Add(Series series)
        {
            series.Chart = Chart;
            AddItem(series);
        }
    }

    public class ChartAreaCollection : ChartElementCollection<ChartArea>
    {
        internal ChartAreaCollection(Chart chart) : base(chart)
        {
        }

        public ChartArea Add(string name)
        {
            var area = new ChartArea(name, Chart);
            AddItem(area);
            return area;
        }
    }

    public class ChartArea
    {
        internal ChartArea(string name, Chart chart)
        {
            Name = name;
            AxisX = new Axis(chart);
            AxisY = new Axis(chart);
        }

        public string Name { get; set; }

        public Axis AxisX { get; }

        public Axis AxisY { get; }
    }

    // Minimum and Maximum are NaN until set, meaning the range is taken from the data.
    public class Axis
    {
        private readonly Chart chart;
        private string title = "";
        private double minimum = double.NaN;
        private double maximum = double.NaN;

        internal Axis(Chart chart)
        {
            this.chart = chart;
        }

        public string Title
        {
            get { return title; }
            set { title = value ?? ""; chart.Invalidate(); }
        }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; chart.Invalidate(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; chart.Invalidate(); }
        }
    }
}
