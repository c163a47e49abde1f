using System.Windows.Controls;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// A text box for a code typed or scanned (a barcode scanner types like a keyboard).
    /// </summary>
    public class BarcodeTextBox : TextBox
    {
        /// <summary>
        /// The code in the box.
        /// </summary>
        public string BarcodeText
        {
            get { return Text; }
        }
    }
}
