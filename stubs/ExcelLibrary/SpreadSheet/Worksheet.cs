/*
 * Stand-in for the outside library ExcelLibrary (ExcelLibrary.SpreadSheet.Worksheet), with only
 * the members this project calls; own code written from the callers (DataLogView.xaml.cs).
 */
namespace ExcelLibrary.SpreadSheet
{
    /// <summary>
    /// A named sheet whose cells are set by row and column.
    /// </summary>
    public class Worksheet
    {
        internal string Name { get; private set; }

        public CellCollection Cells { get; private set; }

        public Worksheet(string name)
        {
            Name = name;
            Cells = new CellCollection();
        }
    }
}
