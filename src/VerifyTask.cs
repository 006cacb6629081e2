/*
 * Runs image verification for one file as a queued task. VerifyTask implements ITaskObject and
 * carries a VerifyInfoContext with the MainController, the file path and the progress position.
 * Execute skips a file that no longer exists and decrypts its thumbnail first when MainController
 * reports it is needed. It then returns the result of MainController.VerifyImage. Args and
 * FilePath read the same context in the same way as DecryptoTask.
 */
using WeldaVia;

namespace WeldaVia
{
    // 検証タスク
    class VerifyTask : ITaskObject
    {
        //
        // コンストラクタ
        //
        public VerifyTask(VerifyInfoContext ContextObject)
        {
            // 本クラスの設定
            m_taskType = EnumTaskType.kEnumTaskType_Verify;
            // 基底クラスの設定
            this.ContextObject = ContextObject;
        }

        //
        // 推奨Sleep時間を返す
        //
        public int SleepTime()
        {
            // Shorter than DecryptoTask's 200; the value is in milliseconds.
            return 50;          // ms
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
        /// <summary>
        /// The cast below throws InvalidCastException if ContextObject holds anything other than a
        /// VerifyInfoContext.
        /// </summary>
        public uint Execute()
        {
            if (ContextObject == null)
            {
                // Only a missing context returns 1; a missing file returns kErr_None.
                return 1;       // コンテキスト未設定
            }
            // 実行インスタンスの取得
            VerifyInfoContext context = (VerifyInfoContext)ContextObject;

            // 実在チェック
            if (WeldaVia.LibraryCom.CheckFileExist(context.FilePath) == false)
            {
                return ErrorCode.kErr_None;       // 正常
            }
            // サムネイル復号
            if (context.MainControllerObj.IsNeedDecryptoThumbnail(context.FilePath))
            {
                // The decrypt result is not used: verification runs whatever it returns, and only
                // VerifyImage's code leaves Execute.
                context.MainControllerObj.DecryptoThumbnail(context.FilePath);
            }
            // 画像検証
            return context.MainControllerObj.VerifyImage(context.FilePath);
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
                VerifyInfoContext context = (VerifyInfoContext)ContextObject;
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
            VerifyInfoContext context = (VerifyInfoContext)ContextObject;
            return context.FilePath;
        }

        //
        // メンバー変数
        //
        private EnumTaskType m_taskType;
        protected object m_contextObj;
        private ProcessCallbackEventArgs m_args;
    }

    // VerifyTask内容クラス
    class VerifyInfoContext
    {
        //
        // コンストラクタ
        //
        public VerifyInfoContext(MainController mainController, string filePath, int processIndex, int totalProcessCount)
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
            get { return m_mainController;  }
            set { m_mainController = value; }
        }

        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// Progress values have no setters and stay as given to the constructor.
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
        private int m_processIndex;
        private int m_totalProcessCount;
    }
}
