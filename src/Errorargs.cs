/*
 * Event arguments carrying one unsigned error code, set at construction and read-only.
 */
using System;

namespace WeldaVia
{
    class ErrorArgs : EventArgs
    {
        private UInt32 m_error;

        public ErrorArgs(UInt32 error)
        {
            m_error = error;
        }

        public UInt32 ErrorCode { get { return m_error; } }
    }
}
