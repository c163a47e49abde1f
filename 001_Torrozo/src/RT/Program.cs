using System;
using System.Windows.Forms;

namespace Torrozo.RT
{
    internal static class Program
    {
        /// <summary>
        /// The RT controller runs as a tray program: RtApplication starts the managers and owns
        /// the tray icon.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new RtApplication());
        }
    }
}
