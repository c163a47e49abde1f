/*
 * Binds a ProcessDataChartDataItem and draws it on the plot canvas as polylines, with a legend of
 * ProcessChartSeries, axis labels and a mouse rollover. Setting ChartData moves the
 * PropertyChanged subscription from the old item to the new one, then rebuilds the legend and
 * draws. After that, "Columns" changes rebuild the legend, "Points" changes redraw, and a legend
 * check box that changes a series' Visibility redraws through the handler each series carries.
 * Draw sets the time span (_begin, _end) and the axis ranges, which X, Y and the mouse handler
 * then read, so the rollover maps the mouse against the span of the last draw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Smart.UI.Converters;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// Draws a ProcessDataChartDataItem: one line per column, redrawn when the item reports new
    /// columns or points. A line has at most about two points per pixel of width (the others are
    /// skipped). Each axis spans the values of the lines shown on it.
    /// </summary>
    public partial class ProcessChartView : UserControl
    {
        /// <summary>
        /// Changing this property runs OnChartDataChanged, the only place the view subscribes to an
        /// item.
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register(
            "ChartData", typeof(ProcessDataChartDataItem), typeof(ProcessChartView),
            new PropertyMetadata(null, OnChartDataChanged));

        /// <summary>
        /// Colours go by legend position, so with twelve entries the thirteenth line reuses blue.
        /// </summary>
        private static readonly Color[] Palette =
        {
            Colors.Blue, Colors.Red, Colors.Green, Colors.DarkOrange, Colors.Purple, Colors.Teal,
            Colors.Brown, Colors.Magenta, Colors.Olive, Colors.SteelBlue, Colors.Crimson, Colors.DarkGoldenrod,
        };

        /// <summary>
        /// The legend's items source; only UpdateSeries changes it, by clearing it and filling it
        /// again.
        /// </summary>
        private readonly ObservableCollection<ProcessChartSeries> _series = new ObservableCollection<ProcessChartSeries>();
        private readonly RolloverDataPointerInfoConverter _rollover = new RolloverDataPointerInfoConverter();
        /// <summary>
        /// One dashed line under the mouse; it is removed before it is added again, so it never
        /// appears twice.
        /// </summary>
        private readonly Line _cursor = new Line() { Stroke = Brushes.Gray, StrokeDashArray = new DoubleCollection { 2, 2 } };
        /// <summary>
        /// Time span of the last Draw; X and the mouse handler map pixels against it.
        /// </summary>
        private DateTime _begin;
        private DateTime _end;

        public ProcessChartView()
        {
            InitializeComponent();
            legend.ItemsSource = _series;
        }

        public ProcessDataChartDataItem ChartData
        {
            get { return (ProcessDataChartDataItem)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        private static void OnChartDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProcessChartView view = (ProcessChartView)d;
            // Unsubscribing the replaced item stops it from redrawing this view afterwards.
            if (e.OldValue != null)
                ((ProcessDataChartDataItem)e.OldValue).PropertyChanged -= view.OnDataChanged;
            if (e.NewValue != null)
                ((ProcessDataChartDataItem)e.NewValue).PropertyChanged += view.OnDataChanged;
            // UpdateSeries returns without drawing when the columns match, so Draw is called here
            // as well to show the new item's points.
            view.UpdateSeries();
            view.Draw();
            view.txtInfo.Text = view.ChartData == null ? null : view.ChartData.Info;
        }

        private void OnDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name is ignored.
            if (e.PropertyName == "Columns")
                UpdateSeries();
            else if (e.PropertyName == "Points")
                Draw();
            else if (e.PropertyName == "Info")
                txtInfo.Text = ChartData.Info;
        }

        /// <summary>
        /// Makes the legend again when the columns changed (a live chart sets the same columns on
        /// every poll); a line hidden before stays hidden.
        /// </summary>
        private void UpdateSeries()
        {
            // A null ChartData counts as no columns, so the legend empties.
            var columns = ChartData == null ? new Dictionary<string, Tuple<string, string, bool>>() : ChartData.Columns;
            Tuple<string, string, bool> column;
            // Nothing has changed when the counts match and every series finds its key with the
            // same display name and axis; a poll that sets the same columns again keeps the
            // legend, its colours and its hidden lines.
            if (columns.Count == _series.Count && _series.All(s => columns.TryGetValue(s.Key, out column)
                && column.Item2 == s.DisplayName && column.Item3 == s.IsPressureAxis))
                return;

            // The keys the user has hidden, carried across the rebuild by key.
            var hidden = _series.Where(s => s.Visibility != Visibility.Visible).Select(s => s.Key).ToList();
            _series.Clear();
            foreach (var pair in columns)
            {
                // The colour follows the dictionary's enumeration order, so the third column gets
                // Palette[2], green; a key that was hidden comes back as Hidden.
                var series = new ProcessChartSeries()
                {
                    Key = pair.Key,
                    DisplayName = pair.Value.Item2,
                    IsPressureAxis = pair.Value.Item3,
                    Color = Palette[_series.Count % Palette.Length],
                    Visibility = hidden.Contains(pair.Key) ? Visibility.Hidden : Visibility.Visible,
                };
                // A legend toggle of Visibility raises PropertyChanged and redraws; the handler
                // goes away with the series at the next Clear.
                series.PropertyChanged += (sender, e) => Draw();
                _series.Add(series);
            }
            Draw();
        }

        /// <summary>
        /// The lines shown that have points.
        /// </summary>
        private List<ProcessChartSeries> Shown()
        {
            if (ChartData == null)
                return new List<ProcessChartSeries>();
            List<Tuple<DateTime, double>> points;
            // Lines that are hidden, missing from Points or empty are left out, so Draw and the
            // rollover never index an empty list.
            return _series.Where(s => s.Visibility == Visibility.Visible
                && ChartData.Points.TryGetValue(s.Key, out points) && points.Count > 0).ToList();
        }

        private void Draw()
        {
            // Clearing the canvas also removes the cursor; the labels are blanked so an empty
            // chart shows none.
            plot.Children.Clear();
            foreach (TextBlock label in new[] { txtLeftMax, txtLeftMid, txtLeftMin, txtRightMax, txtRightMid, txtRightMin, txtBegin, txtEnd })
                label.Text = null;
            var shown = Shown();
            // Before layout the canvas has no size; plot_SizeChanged draws again once it has one.
            if (shown.Count == 0 || plot.ActualWidth <= 0 || plot.ActualHeight <= 0)
                return;

            // Points are oldest first, so a line from 10:00 to 10:05 and one from 10:01 to 10:06
            // together span 10:00 to 10:06.
            _begin = shown.Min(s => ChartData.Points[s.Key][0].Item1);
            _end = shown.Max(s => ChartData.Points[s.Key].Last().Item1);
            // Non-pressure lines share the left range and pressure lines the right; a range is
            // null when no shown line uses it.
            var left = Range(shown.Where(s => !s.IsPressureAxis));
            var right = Range(shown.Where(s => s.IsPressureAxis));
            foreach (var series in shown)
            {
                var points = ChartData.Points[series.Key];
                var range = series.IsPressureAxis ? right : left;
                // About two points per pixel: 5000 points on a 1000-pixel plot give step 5000 /
                // 2000 = 2, so every other point is drawn; up to 3999 points keep step 1.
                int step = Math.Max(1, points.Count / (int)(plot.ActualWidth * 2));
                var line = new Polyline() { Stroke = new SolidColorBrush(series.Color), StrokeThickness = 1 };
                for (int i = 0; i < points.Count; i += step)
                    line.Points.Add(new Point(X(points[i].Item1), Y(points[i].Item2, range)));
                plot.Children.Add(line);
            }

            ShowAxis(left, txtLeftMax, txtLeftMid, txtLeftMin);
            ShowAxis(right, txtRightMax, txtRightMid, txtRightMin);
            txtBegin.Text = _begin.ToString("yyyy/MM/dd HH:mm:ss");
            txtEnd.Text = _end.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// The lowest and highest value of the lines (null when there are none, widened when
        /// they are equal).
        /// </summary>
        private Tuple<double, double> Range(IEnumerable<ProcessChartSeries> series)
        {
            // All values of the lines on one axis, pooled into one range.
            var values = series.SelectMany(s => ChartData.Points[s.Key]).Select(p => p.Item2).ToList();
            if (values.Count == 0)
                return null;
            double min = values.Min(), max = values.Max();
            // Equal min and max would make Y divide by zero, so a flat line at 5 gets the range 4
            // to 6 and is drawn at mid-height.
            return min == max ? Tuple.Create(min - 1, max + 1) : Tuple.Create(min, max);
        }

        private void ShowAxis(Tuple<double, double> range, TextBlock max, TextBlock mid, TextBlock min)
        {
            if (range == null)
                return;
            // G4 keeps four significant digits, so 1013.25 is shown as 1013.
            max.Text = range.Item2.ToString("G4");
            mid.Text = ((range.Item1 + range.Item2) / 2).ToString("G4");
            min.Text = range.Item1.ToString("G4");
        }

        private double X(DateTime time)
        {
            // At least one tick, so a span of a single instant does not divide by zero and puts
            // every point at x 0.
            double span = Math.Max((_end - _begin).Ticks, 1);
            // Linear in time: with a 10-minute span on a 600-pixel plot, a point 5 minutes in lies
            // at x 300.
            return (time - _begin).Ticks / span * plot.ActualWidth;
        }

        private double Y(double value, Tuple<double, double> range)
        {
            // Screen y grows downward, so the minimum maps to the bottom: with a range of 0 to 100
            // and a height of 200, the value 25 lies at y 150.
            return plot.ActualHeight - (value - range.Item1) / (range.Item2 - range.Item1) * plot.ActualHeight;
        }

        private void plot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Points are placed in pixels, so a new size needs a full redraw.
            Draw();
        }

        /// <summary>
        /// Shows the last value at or before the time under the mouse of each line shown.
        /// </summary>
        private void plot_MouseMove(object sender, MouseEventArgs e)
        {
            var shown = Shown();
            plot.Children.Remove(_cursor);
            if (shown.Count == 0)
                return;
            double x = e.GetPosition(plot).X;
            // The inverse of X: a pixel is turned back into a time against the span of the last
            // Draw.
            DateTime time = _begin + TimeSpan.FromTicks((long)(x / plot.ActualWidth * (_end - _begin).Ticks));
            var text = new StringBuilder();
            foreach (var series in shown)
            {
                var points = ChartData.Points[series.Key];
                // Binary search for the last point at or before time; rounding m up keeps lo
                // moving when hi is lo + 1. A time before the first point leaves lo at 0, so that
                // point is shown.
                int lo = 0, hi = points.Count - 1;
                while (lo < hi)
                {
                    int m = (lo + hi + 1) / 2;
                    if (points[m].Item1 <= time) lo = m; else hi = m - 1;
                }
                text.AppendLine(series.DisplayName + " " + _rollover.Convert(new object[] { points[lo].Item1, points[lo].Item2 }, typeof(string), null, CultureInfo.CurrentCulture));
            }
            // TrimEnd drops the newline that AppendLine adds after the last line.
            txtRollover.Text = text.ToString().TrimEnd();
            rolloverBox.Visibility = Visibility.Visible;
            _cursor.X1 = _cursor.X2 = x;
            _cursor.Y1 = 0;
            _cursor.Y2 = plot.ActualHeight;
            // The cursor is added last, so it sits above the lines.
            plot.Children.Add(_cursor);
        }

        private void plot_MouseLeave(object sender, MouseEventArgs e)
        {
            rolloverBox.Visibility = Visibility.Collapsed;
            plot.Children.Remove(_cursor);
        }
    }
}
