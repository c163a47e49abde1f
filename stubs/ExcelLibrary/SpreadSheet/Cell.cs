/*
 * Stand-in for the outside library ExcelLibrary (ExcelLibrary.SpreadSheet.Cell), with only the
 * members this project calls; own code written from the callers (DataLogView.xaml.cs).
 */
namespace ExcelLibrary.SpreadSheet
{
    /// <summary>
    /// One cell value: a string, a number or a DateTime (anything else is written as its text).
    /// </summary>
    public class Cell
    {
        internal object Value { get; private set; }

        public Cell(object value)
        {
            Value = value;
        }
    }
}
