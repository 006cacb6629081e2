using System;
using System.Windows.Forms;

namespace WeldaVia
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのエントリポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            CurrentCulture.GetCurrentCulture(@"SOFTWARE\WeldaVia");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 初期化に失敗したら（メッセージは InitializeLibrary が表示する）終了する
            if (LibraryCom.InitializeLibrary() != ErrorCode.kErr_None)
            {
                return;
            }
            Application.Run(new MainForm());
            LibraryCom.TerminateLibrary();
            Properties.Settings.Default.Save();
        }
    }
}
