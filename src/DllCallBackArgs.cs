/*
 * Wraps an unsigned percentage for the card SDK progress callback; MainForm's handler forwards it
 * to the verify dialog and returns false once verification is canceled.
 */
using System;

namespace WeldaVia
{
    /// <summary>
    /// カードSDKの処理進捗（パーセント）
    /// </summary>
    public class DllCallBackArgs : EventArgs
    {
        private uint m_percent;

        public DllCallBackArgs(uint percent)
        {
            m_percent = percent;
        }

        public uint Percent { get { return m_percent; } }
    }

    /// <summary>
    /// 進捗の通知。false を返すと処理を中止する
    /// </summary>
    public delegate bool DllCallBackEventHandler(object sender, DllCallBackArgs e);
}
