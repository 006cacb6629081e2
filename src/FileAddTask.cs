/*
 * Implements ITaskObject for adding one file: the task holds a FileAddContext and, when run, asks
 * its MainController to add the context's path. Execute, Args and FilePath all read the same
 * context, so ContextObject must hold a FileAddContext or be null. A null context gives return
 * code 1, a null sender and a null path rather than an exception.
 */
namespace WeldaVia
{
    class FileAddTask : ITaskObject
    {
        private EnumTaskType m_taskType;
        protected object m_contextObj;
        private ProcessCallbackEventArgs m_args;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ContextObject">ファイル追加のコンテキストオブジェクト</param>
        public FileAddTask(FileAddContext ContextObject)
        {
            m_taskType = EnumTaskType.kEnumTaskType_FileAdd;
            m_contextObj = ContextObject;
        }

        /// <summary>
        /// 処理しているタスクの待機時間を取得するメソッド
        /// </summary>
        /// <return>int型、待機時間(ms)</return>
        public int SleepTime()
        {
            // One millisecond, against 10 for the device check task.
            return 1;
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
            if (ContextObject == null)
            {
                return 1;
            }

            // A non-null context of another type makes this cast throw InvalidCastException. An
            // exception from AddFile also propagates, so 0 is returned only after AddFile returns
            // normally.
            FileAddContext obj = (FileAddContext)ContextObject;

            //ファイル追加処理
            obj.MainControllerObj.AddFile(obj.FilePath);

            return 0;
        }

        /// <summary>
        /// タスクのイベント引数
        /// </summary>
        public ProcessCallbackEventArgs Args
        {
            get
            {
                if (ContextObject == null)
                {
                    return new ProcessCallbackEventArgs(null, 0, 0);
                }

                FileAddContext contextObj = (FileAddContext)ContextObject;

                // A context built with index 2 and total 5 yields (this, 2, 5). Each read creates
                // a new object, and m_args is not consulted.
                return new ProcessCallbackEventArgs(this, contextObj.ProcessIndex, contextObj.TotalProcessCount);
            }
            set
            {
                m_args = value;
            }
        }

        /// <summary>
        /// 追加を行うファイルパス
        /// </summary>
        public string FilePath()
        {
            if (ContextObject == null)
            {
                return null;
            }
            FileAddContext contextObj = (FileAddContext)ContextObject;

            return contextObj.FilePath;
        }
    }
}
