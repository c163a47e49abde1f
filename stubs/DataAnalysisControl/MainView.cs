/*
 * Stand-in for the outside library DataAnalysisControl (DataAnalysisControl.MainView), with only
 * the members this project calls; own code written from the callers (DataChartingView.xaml.cs).
 * It draws no charts: two dates pick a range of days, a grid lists the runs the context set in
 * CONTEXT gives for it, and a second grid shows the sampled values of the chosen run. Keep this
 * namespace free of other names: RecipeEditorViewModel.cs imports it beside the framework's.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DataAnalysisControl.Core;

namespace DataAnalysisControl
{
    /// <summary>
    /// The data-analysis view, two plain tables here.
    /// </summary>
    public class MainView : UserControl
    {
        private readonly DatePicker _from = new DatePicker { SelectedDate = DateTime.Today };
        private readonly DatePicker _to = new DatePicker { SelectedDate = DateTime.Today };
        private readonly DataGrid _runs = new DataGrid { IsReadOnly = true };
        private readonly DataGrid _values = new DataGrid { IsReadOnly = true };

        public MainView()
        {
            var dates = new StackPanel { Orientation = Orientation.Horizontal };
            dates.Children.Add(_from);
            dates.Children.Add(_to);
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(_runs, 1);
            Grid.SetRow(_values, 2);
            grid.Children.Add(dates);
            grid.Children.Add(_runs);
            grid.Children.Add(_values);
            Content = grid;

            // The runs are read again when the view shows or a date changes; the host sets the
            // context before that.
            IsVisibleChanged += (s, e) => { if (IsVisible) ShowRuns(); };
            _from.SelectedDateChanged += (s, e) => ShowRuns();
            _to.SelectedDateChanged += (s, e) => ShowRuns();
            _runs.SelectionChanged += (s, e) =>
                _values.ItemsSource = _runs.SelectedItem == null ? null : CONTEXT.Context.GetData(_runs.SelectedItem).DefaultView;
            // Column names such as "System.IoRf.Rf.PowerSetPoint" hold dots, which a binding path
            // would read as nested properties.
            _values.AutoGeneratingColumn += (s, e) =>
                ((DataGridBoundColumn)e.Column).Binding = new Binding("[" + e.PropertyName + "]");
        }

        /// <summary>
        /// Lists the runs begun from the start of the first day to the end of the last; a date
        /// left empty is today.
        /// </summary>
        private void ShowRuns()
        {
            _runs.ItemsSource = CONTEXT.Context.GetRuns(_from.SelectedDate ?? DateTime.Today,
                (_to.SelectedDate ?? DateTime.Today).AddDays(1).AddMilliseconds(-1));
        }

        /// <summary>
        /// Switches the view to the given culture name (e.g. "en-US", "zh-CN"): dates and numbers
        /// are written as it writes them.
        /// </summary>
        public void UpdateCultureResource(string culture)
        {
            Language = XmlLanguage.GetLanguage(culture);
        }
    }
}
