/*
 * Stand-in for the outside library ExcelLibrary (ExcelLibrary.SpreadSheet.Workbook), with only the
 * members this project calls; own code written from the callers (DataLogView.xaml.cs). Save hands
 * the sheets on to NPOI, whose HSSF part writes a real .xls (BIFF8) file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ExcelLibrary.SpreadSheet
{
    /// <summary>
    /// The sheets to write, in order, and the writer.
    /// </summary>
    public class Workbook
    {
        public List<Worksheet> Worksheets { get; private set; }

        public Workbook()
        {
            Worksheets = new List<Worksheet>();
        }

        /// <summary>
        /// Writes every sheet's cells to an .xls file at path: DateTime as a date-formatted number,
        /// float (the logged values) as a number, anything else as its text; a null value leaves
        /// the cell empty.
        /// </summary>
        public void Save(string path)
        {
            var book = new HSSFWorkbook();
            var dateStyle = book.CreateCellStyle();
            dateStyle.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");

            foreach (var worksheet in Worksheets)
            {
                // A sheet name Excel refuses (empty, too long, or with []*?/\:) is made safe.
                var sheet = book.CreateSheet(WorkbookUtil.CreateSafeSheetName(worksheet.Name));
                foreach (var pair in worksheet.Cells.All)
                {
                    if (pair.Value == null || pair.Value.Value == null)
                        continue;
                    var row = sheet.GetRow(pair.Key.Item1) ?? sheet.CreateRow(pair.Key.Item1);
                    var cell = row.CreateCell(pair.Key.Item2);
                    var value = pair.Value.Value;
                    if (value is DateTime)
                    {
                        cell.SetCellValue((DateTime)value);
                        cell.CellStyle = dateStyle;
                    }
                    else if (value is float)
                    {
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                    else
                    {
                        cell.SetCellValue(value.ToString());
                    }
                }
            }

            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                book.Write(stream);
            }
        }
    }
}
