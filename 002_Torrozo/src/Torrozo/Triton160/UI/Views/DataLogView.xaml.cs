/*
 * Code-behind for the process log screen, where the operator picks a begin and end date and time,
 * narrows by recipe and lot, and exports results to .xls files through ExcelLibrary. Any change to
 * the range refreshes the recipe list held by DataLogViewModel. Query loads the matching runs into
 * its DataLogList, and selecting a run passes that run to UpdateData. The two export handlers read
 * DataLogList and ProcessData back from the view model, so each one uses whatever the last query
 * or selection left there.
 */
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ExcelLibrary.SpreadSheet;
using Torrozo.Triton160.UI.Properties;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// DataLogView.xaml 的交互逻辑
    /// </summary>
    public partial class DataLogView : UserControl
    {
        /// <summary>
        /// The single view model that both the bindings and the event handlers use.
        /// </summary>
        private DataLogViewModel _viewModel;

        public DataLogView()
        {
            InitializeComponent();
            _viewModel = new DataLogViewModel();
            DataContext = _viewModel;
            var dt = DateTime.Now;
            
            // The begin calendar opens on the page holding the previous day, while both selected
            // dates are today. With the times below, the default range is the whole current day,
            // 00:00:00 to 23:59:59.
            dateBegin.DisplayDate = dt - new TimeSpan(1, 0, 0, 0);
            dateEnd.DisplayDate = dt;
            dateBegin.SelectedDate = dt;
            dateEnd.SelectedDate = dt;
            timeBegin.Value = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
            timeEnd.Value = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
            dataGrid_LotList.CanUserAddRows = false;

            // Loads the recipe list once here, since the change handlers skip their work until the
            // control is loaded.
            _viewModel.UpdateRecipeList(BeginTime, EndTime);
            IsVisibleChanged += DataLogView_IsVisibleChanged;
        }


        private void DataLogView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Returns early before the first load; the constructor has already filled the recipe
            // list.
            if (!IsLoaded)
                return;

            if (IsVisible)
                _viewModel.UpdateRecipeList(BeginTime, EndTime);
        }

        private void buttonQuery_Click(object sender, RoutedEventArgs e)
        {
            // The lot filter is the trimmed barcode text, while the recipe filter is passed
            // untrimmed.
            _viewModel.UpdateDataLogList(BeginTime, EndTime, recipeName.Text, LotTextBox.BarcodeText.Trim());

            var dataLogList = _viewModel.DataLogList;
            ButtonExportList.IsEnabled = dataLogList != null && dataLogList.Count > 0;
        }

        private void dateBegin_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
                return;
            _viewModel.UpdateRecipeList(BeginTime, EndTime);
        }

        private void timeBegin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!IsLoaded)
                return;
            _viewModel.UpdateRecipeList(BeginTime, EndTime);
        }

        private void dateEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
                return;
            _viewModel.UpdateRecipeList(BeginTime, EndTime);
        }

        private void timeEnd_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!IsLoaded)
                return;
            _viewModel.UpdateRecipeList(BeginTime, EndTime);
        }

        private void dataGrid_DataLogList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataLogItem log = dataGrid_LotList.SelectedItem as DataLogItem;

            // Called with null when the selection is cleared, and the data export button follows
            // the same test.
            _viewModel.UpdateData(log);

            ButtonExportData.IsEnabled = log != null;
        }

         

        private DateTime BeginTime
        {
            get
            {
                // Falls back to today when no date is picked. The time comes from timeBegin to the
                // second, so 08:30:15.500 becomes 08:30:15.000.
                var date = dateBegin.SelectedDate.HasValue ? dateBegin.SelectedDate.Value : DateTime.Now;
                return new DateTime(date.Year, date.Month, date.Day, timeBegin.Value.Value.Hour, timeBegin.Value.Value.Minute, timeBegin.Value.Value.Second);
            }

        }

        private DateTime EndTime
        {
            get
            {
                var date = dateEnd.SelectedDate.HasValue ? dateEnd.SelectedDate.Value : DateTime.Now;
                // Adds 999 ms so the end includes its last second: a picked 23:59:59 becomes
                // 23:59:59.999.
                return new DateTime(date.Year, date.Month, date.Day, timeEnd.Value.Value.Hour, timeEnd.Value.Value.Minute, timeEnd.Value.Value.Second, 999);
            }
        }

        private void buttonLotListExport_Click(object sender, RoutedEventArgs e)
        {
            var lotList = _viewModel.DataLogList;
            // With nothing to export, returns without opening a dialog.
            if (lotList == null || lotList.Count == 0)
                return;

            var dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xls"; // Default file extension
            dlg.Filter = "数据表格文件|*.xls";
            // The default name is LotList plus the begin date as yyyyMMdd, and the same date
            // string names the sheet.
            dlg.FileName = string.Format("LotList{0}", BeginTime.ToString("yyyyMMdd"));

            if (dlg.ShowDialog() == true)
            {
                // Any existing file at the chosen path is deleted before the workbook is written.
                if (System.IO.File.Exists(dlg.FileName))
                {
                    System.IO.File.Delete(dlg.FileName);
                }
                var workbook = new Workbook();
                var worksheet = new Worksheet(BeginTime.ToString("yyyyMMdd"));
                int i = 0;
                // Row 0 holds five localized headers, and each run follows on row j + 1 in the
                // same column order.
                worksheet.Cells[0, i++] = new Cell(Torrozo.Triton160.UI.Properties.Resources.LotName);
                worksheet.Cells[0, i++] = new Cell(Torrozo.Triton160.UI.Properties.Resources.RecipeName);
                worksheet.Cells[0, i++] = new Cell(Torrozo.Triton160.UI.Properties.Resources.ProcessBeginTime);
                worksheet.Cells[0, i++] = new Cell(Torrozo.Triton160.UI.Properties.Resources.ProcessEndTime);
                worksheet.Cells[0, i++] = new Cell(Torrozo.Triton160.UI.Properties.Resources.RecipeResult);

                for (int j = 0; j < lotList.Count; j++)
                {
                    int col = 0;
                    worksheet.Cells[j + 1, col++] = new Cell(lotList[j].LotName);
                    worksheet.Cells[j + 1, col++] = new Cell(lotList[j].RecipeName);
                    worksheet.Cells[j + 1, col++] = new Cell(lotList[j].ProcessBeginTime);
                    worksheet.Cells[j + 1, col++] = new Cell(lotList[j].ProcessEndTime);
                    worksheet.Cells[j + 1, col++] = new Cell(lotList[j].RecipeResult);
                }
                workbook.Worksheets.Add(worksheet);
                workbook.Save(dlg.FileName);
            }
        }


        private void buttonLotDetailsExport_Click(object sender, RoutedEventArgs e)
        {
            DataLogItem log = dataGrid_LotList.SelectedItem as DataLogItem;
            if (log == null)
            {
                System.Windows.MessageBox.Show(Torrozo.Triton160.UI.Properties.Resources.NoDataSelectedPleaseSelectLotFromTheLotList);
                return;
            }

            var dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xls"; // Default file extension
            dlg.Filter = "数据表格文件|*.xls";
            dlg.FileName = string.Format("{0}", log.DataLogName);
            if (dlg.ShowDialog() == true)
            {
                if (System.IO.File.Exists(dlg.FileName))
                {
                    System.IO.File.Delete(dlg.FileName);
                }
                var workbook = new Workbook();
                var worksheet = new Worksheet(log.DataLogName);

                // Builds a pivot. columnOfName maps each dbName to its column, counting from 1, and
                // rowOfTime maps each timestamp to its row, counting from 1. Row 0 holds the names,
                // column 0 the timestamps, and cell 0,0 stays empty.
                Dictionary<string, int> columnOfName = new Dictionary<string, int>();
                var rowOfTime = new Dictionary<DateTime, int>();
                int lastColumn = 0;
                int lastRow = 0;
                foreach (var item in _viewModel.ProcessData ?? new List<Torrozo.Core.UI.ControlDataContext.HistoryDataItem>())
                {
                    // Rows and columns are numbered in order of first appearance, not sorted. For
                    // samples (t1,A,1), (t1,B,2), (t2,A,3): t1 is row 1, t2 is row 2, A is column
                    // 1 and B is column 2, giving cells [1,1]=1, [1,2]=2, [2,1]=3 and an empty
                    // [2,2].
                    if (!rowOfTime.ContainsKey(item.dateTime))
                    {
                        lastRow++;
                        rowOfTime[item.dateTime] = lastRow;
                        worksheet.Cells[lastRow, 0] = new Cell(item.dateTime);
                    }
                     if (!columnOfName.ContainsKey(item.dbName))
                    {
                        lastColumn++;
                        columnOfName[item.dbName] = lastColumn;
                        worksheet.Cells[0, lastColumn] = new Cell(item.dbName);
                    }
                    // A repeated timestamp and name pair overwrites the earlier value.
                    worksheet.Cells[rowOfTime[item.dateTime], columnOfName[item.dbName]] = new Cell(item.value);
                }

                workbook.Worksheets.Add(worksheet);
                workbook.Save(dlg.FileName);

            }
        }

    }
}
