/*
 * Bundles what one file-add task needs: the MainController that performs the addition, the file
 * path, and this task's index with the total task count. FileAddTask reads the controller and path
 * in Execute, and passes the index and total to ProcessCallbackEventArgs in Args.
 */
namespace WeldaVia
{
    class FileAddContext
    {
        private MainController m_mainController;        //MainController
        private string m_filePath;                      //ファイルパス
        private int m_processIndex;                     //処理インデックス
        private int m_totalProcessCount;                //処理インデックスを実行するタスクの総数

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mainController">MainController オブジェクト</param>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="processIndex">処理インデックス</param>
        /// <param name="totalProcessCount">処理インデックスを実行するタスクの総数</param>
        public FileAddContext(MainController mainController, string filePath, int processIndex, int totalProcessCount)
        {
            m_mainController = mainController;
            m_filePath = filePath;
            m_processIndex = processIndex;
            m_totalProcessCount = totalProcessCount;
        }

        /// <summary>
        /// プロパティ
        /// </summary>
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
        public int ProcessIndex
        {
            // Index and total have no setters, so they are fixed at construction. The controller
            // and path can be replaced later.
            get { return m_processIndex; }
        }
        public int TotalProcessCount
        {
            get { return m_totalProcessCount; }
        }
    }
}
