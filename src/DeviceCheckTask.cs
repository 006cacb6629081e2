/*
 * Implements ITaskObject for a device connection check. Execute returns whatever status
 * EDSSecCardDevice.Instance.CheckDeviceConnection yields, and SleepTime reports a 10 ms wait. The
 * context starts null and, once set, is read as a VerifyInfoContext by FilePath.
 */
namespace WeldaVia
{
    class DeviceCheckTask : ITaskObject
    {
        private EnumTaskType m_taskType;
        protected object m_contextObj;
        private ProcessCallbackEventArgs m_args;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceCheckTask()
        {
            m_taskType = EnumTaskType.kEnumTaskType_DeviceCheck;
            m_contextObj = null;
        }

        /// <summary>
        /// 処理しているタスクの待機時間を取得するメソッド(10msec)
        /// </summary>
        /// <return>int型、待機時間(ms)</return>
        public int SleepTime()
        {
            return 10;
        }

        /// <summary>
        /// タスクを種類を取得する
        /// </summary>
        public EnumTaskType TaskType
        {
            get { return m_taskType; }
            set { m_taskType = value; }
        }

        /// <summary>
        /// このタスクで使用するコンテキストオブジェクト
        /// </summary>
        public object ContextObject
        {
            get { return m_contextObj; }
            set { m_contextObj = value; }
        }

        /// <summary>
        /// タスクを処理する
        /// </summary>
        public uint Execute()
        {
            return EDSSecCardDevice.Instance.CheckDeviceConnection();
        }

        /// <summary>
        /// タスクのイベント引数
        /// </summary>
        public ProcessCallbackEventArgs Args
        {
            get
            {
                // Each read builds a new args object with sender this, index 0 and total 0. A
                // value given to the setter is kept in m_args and is not what this returns.
                return new ProcessCallbackEventArgs(this, 0, 0);
            }
            set
            {
                m_args = value;
            }
        }

        /// <summary>
        /// 検証を行うファイルパス
        /// </summary>
        public string FilePath()
        {
            // Null until ContextObject is assigned, since the constructor leaves it null.
            if (ContextObject == null)
            {
                return null;
            }
            // A context of any other type makes this cast throw InvalidCastException.
            VerifyInfoContext contextObj = (VerifyInfoContext)ContextObject;

            return contextObj.FilePath;
        }
    }
}
