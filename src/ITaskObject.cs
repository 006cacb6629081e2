/*
 * Defines what a queued task exposes to the runner and to MainForm: a type that routes completion
 * handling and cancellation, a context object, a file path, a sleep time and a uint result from
 * Execute.
 */
namespace WeldaVia
{
    /// <summary>
    /// 処理タスクの種類
    /// </summary>
    enum EnumTaskType : uint
    {
        kEnumTaskType_FileAdd = 0,
        kEnumTaskType_Verify,
        kEnumTaskType_DecryptoThumbnail,
        kEnumTaskType_DeviceCheck,
    }

    /// <summary>
    /// TaskRunner が順に実行するタスク
    /// </summary>
    interface ITaskObject
    {
        int SleepTime();
        EnumTaskType TaskType { get; set; }
        object ContextObject { get; set; }
        uint Execute();
        ProcessCallbackEventArgs Args { get; set; }
        string FilePath();
    }

    /// <summary>
    /// タスクの進捗（何番目か、総数）
    /// </summary>
    class ProcessCallbackEventArgs : System.EventArgs
    {
        private ITaskObject m_task;
        private int m_processIndex;
        private int m_totalProcessCount;

        /// <summary>
        /// A ProcessIndex equal to TotalProcessCount marks the last task of a batch, e.g. 5 of 5,
        /// which MainForm uses to finish status or progress updates.
        /// </summary>
        public ProcessCallbackEventArgs(ITaskObject task, int processIndex, int totalProcessCount)
        {
            m_task = task;
            m_processIndex = processIndex;
            m_totalProcessCount = totalProcessCount;
        }

        public ITaskObject Task { get { return m_task; } }
        public int ProcessIndex { get { return m_processIndex; } }
        public int TotalProcessCount { get { return m_totalProcessCount; } }
    }
}
