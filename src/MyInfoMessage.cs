/*
 * Shows informational dialogs: ShowInfoMessage calls MessageBox.Show with an OK button, the
 * information icon and the assembly's product name as caption, and blocks until the user closes
 * it.
 */
using System.Windows.Forms;
using WeldaVia.Strings;

namespace WeldaVia
{
    /// <summary>
    /// 情報メッセージ表示
    /// </summary>
    class MyInfoMessage
    {
        // 情報メッセージ
        public enum ApplicationInfo : uint
        {
            /// <summary>
            /// Values start at 0 and follow declaration order.
            /// </summary>
            kAppInfo_DeviceAndCardConnected = 0,            // カードリーダーとメモリカードが接続中
            kAppInfo_ProcessCanceled,                       // 処理中止
        };

        /// <summary>
        /// ODSUの情報ダイアログを表示する
        /// </summary>
        /// <param name="id">表示する情報ID</param>
        public static void ShowAppInfoMessage(ApplicationInfo id)
        {
            switch (id)
            {
                default:
                    break;
            }
        }


        /// <summary>
        /// 情報メッセージの表示
        /// </summary>
        /// <param name="message">情報メッセージ</param>
        public static void ShowInfoMessage(string message)
        {
            MessageBox.Show(message, AssemblyInfo.AssemblyAppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
