/*
 * Runs thumbnail decryption for one file as a queued task. DecryptoTask implements ITaskObject and
 * carries a DecryptoInfoContext holding the MainController, the file path and the progress
 * position. Execute skips files that are gone or have no display row, and otherwise hands the path
 * to MainController.DecryptoThumbnail. Args and FilePath read the same context for progress
 * reporting and file identification.
 */
namespace WeldaVia
{
    // 復号タスク
    class DecryptoTask : ITaskObject
    {
        /// <summary>
        /// The task type is fixed here, but ContextObject stays publicly settable. Execute, Args
        /// and FilePath all cast it to DecryptoInfoContext, so any other object stored there throws
        /// InvalidCastException.
        /// </summary>
        public DecryptoTask(DecryptoInfoContext ContextObject)
        {
            // 本クラスの設定
            m_taskType = EnumTaskType.kEnumTaskType_DecryptoThumbnail;
            // 基底クラスの設定
            this.ContextObject = ContextObject;
        }

        //
        // 推奨Sleep時間を返す
        //
        public int SleepTime()
        {
            return 200;          // ms
        }

        //
        // プロパティ
        //
        public EnumTaskType TaskType
        {
            get { return m_taskType; }
            set { m_taskType = value; }
        }

        public object ContextObject
        {
            get { return m_contextObj; }
            set { m_contextObj = value; }
        }
        public uint Execute()
        {
            if (ContextObject == null)
            {
                // A missing context is the only case that returns 1; every other exit returns
                // kErr_None or the decrypt result.
                return 1;       // コンテキスト未設定
            }
            // 実行インスタンスの取得
            DecryptoInfoContext context = (DecryptoInfoContext)ContextObject;

            // 実在チェック
            if (WeldaVia.LibraryCom.CheckFileExist(context.FilePath) == false)
            {
                // A file that no longer exists counts as success: nothing is decrypted and no
                // error code reaches the caller.
                return ErrorCode.kErr_None;       // 正常
            }
            // 列コントロール部のインデックスを取得
            int dispIndex = context.MainControllerObj.DispIndexFromFilePath(context.FilePath);
            // -1 means DispIndexFromFilePath found no row for the path; the task then ends as
            // success without decrypting.
            if (dispIndex == -1)
            {
                return ErrorCode.kErr_None;       // 正常
            }
            // サムネイル復号
            return context.MainControllerObj.DecryptoThumbnail(context.FilePath);
        }

        /// <summary>
        /// Each read builds a new ProcessCallbackEventArgs from the context's ProcessIndex and
        /// TotalProcessCount; with no context it has a null sender and 0 of 0.
        /// </summary>
        public ProcessCallbackEventArgs Args
        {
            get
            {
                // コンテキストがnull
                if (ContextObject == null)
                {
                    // 空のコンテキスト
                    return new ProcessCallbackEventArgs(null, 0, 0);
                }
                // 実行インスタンスの取得
                DecryptoInfoContext context = (DecryptoInfoContext)ContextObject;
                // コンテキストを作成
                return new ProcessCallbackEventArgs(this, context.ProcessIndex, context.TotalProcessCount);
            }

            set { m_args = value; }
        }

        public string FilePath()
        {
            // コンテキストがnull
            if (ContextObject == null)
            {
                // NULL
                return null;
            }
            // 実行インスタンスの取得
            DecryptoInfoContext context = (DecryptoInfoContext)ContextObject;
            return context.FilePath;
        }

        //
        // メンバー変数
        //
        private EnumTaskType m_taskType;
        protected object m_contextObj;
        private ProcessCallbackEventArgs m_args;
    }

    // DecryptoTask内容クラス
    class DecryptoInfoContext
    {
        //
        // コンストラクタ
        //
        public DecryptoInfoContext(MainController mainController, string filePath, int processIndex, int totalProcessCount)
        {
            m_mainController = mainController;          // ODSU本体
            m_filePath = filePath;                      // ファイルパス
            // プログレス情報
            m_processIndex = processIndex;
            m_totalProcessCount = totalProcessCount;
        }
        //
        // プロパティ
        //
        public MainController MainControllerObj
        {
            get { return m_mainController; }
            set { m_mainController = value; }
        }

        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// ProcessIndex and TotalProcessCount have no setters, so the progress position is fixed at
        /// construction; only the controller and path can change afterwards.
        /// </summary>
        public int ProcessIndex
        {
            get { return m_processIndex; }
        }

        public int TotalProcessCount
        {
            get { return m_totalProcessCount; }
        }

        //
        // メンバー変数
        //
        private MainController m_mainController;            // ODSU本体
        private string m_filePath;                          // 処理対象ファイル
                // プログレス情報
        private int m_processIndex;
        private int m_totalProcessCount;
    }
}
