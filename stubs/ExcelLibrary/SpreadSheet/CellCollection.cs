/*
 * Stand-in for the outside library ExcelLibrary (the type behind Worksheet.Cells), with only the
 * members this project calls; own code written from the callers (DataLogView.xaml.cs).
 */
using System;
using System.Collections.Generic;

namespace ExcelLibrary.SpreadSheet
{
    /// <summary>
    /// The cells of one sheet, set by zero-based row and column.
    /// </summary>
    public class CellCollection
    {
        private readonly Dictionary<Tuple<int, int>, Cell> _cells = new Dictionary<Tuple<int, int>, Cell>();

        public Cell this[int row, int col]
        {
            set { _cells[Tuple.Create(row, col)] = value; }
        }

        internal IEnumerable<KeyValuePair<Tuple<int, int>, Cell>> All
        {
            get { return _cells; }
        }
    }
}
