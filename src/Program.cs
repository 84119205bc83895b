/*
 * Starts the Windows Forms application and runs its message loop until the XMLFormatForm window
 * closes.
 */
namespace XMLFormat {
    using System;
    using System.Windows.Forms;

    static class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            // Must be called before any form is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new XMLFormatForm());
        }
    }
}
