using System.Windows.Controls;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// Shows one message; SetMessage replaces the text shown.
    /// </summary>
    public partial class MessageControl : UserControl
    {
        public MessageControl()
        {
            InitializeComponent();
        }

        public void SetMessage(MessageType type, string message)
        {
            txtMessage.Text = message;
        }
    }
}
