/*
 * Keeps the program's list of loaded image files as one shared instance and answers the UI's
 * questions about it. Each accepted file becomes an entry in a full list, kept in the order files
 * were added. CreateDispThumbList rebuilds a second list of positions into that full list, holding
 * only the entries the current view mode lets through and sorted by file name when that mode is
 * set. Most public methods take or return positions in that display list, and m_index picks the
 * current entry that the single-entry properties read and write. Verification and decryption go
 * through the card device, whose connection and XMCID decide what may be decrypted, and logging
 * out discards decrypted thumbnails.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using EDSDK;
using System.Windows.Forms;
using System.IO;

namespace WeldaVia
{
    /// <summary>
    /// The private constructor runs only for Instance, so all callers share the same lists, current
    /// position and login state. Most list access is guarded by lock (this). C# locks are
    /// re-entrant, so a locked method such as AddFile can call another locked method such as
    /// CheckFile on the same thread.
    /// </summary>
    sealed class MainController
    {
        public static readonly MainController Instance = new MainController();
        /// <summary>
        /// The card device singleton. Its ValidConnection and XMCID are compared with each image's
        /// XMCID to decide whether an entry can be decrypted, and its Decription and VerifyImage
        /// calls do the actual work.
        /// </summary>
        private EDSSecCardDevice m_cardDevice;

        //カレント表示のPreviewImage
        private int m_index;

        //写真エリア初期とき表示するビットマップ
        private Bitmap m_questionBitmap;

        //写真リストのソートモード
        private EnumThumbSortMode m_ThumbSortMode;
        /// <summary>
        /// Setting the sort mode does not rebuild the display list. The new order takes effect on
        /// the next CreateDispThumbList call, whereas the ImageViewMode setter rebuilds the list at
        /// once.
        /// </summary>
        public EnumThumbSortMode ThumbSortMode
        {
            get { return m_ThumbSortMode; }
            set { m_ThumbSortMode = value; }
        }

        //写真一覧の表示モード
        private EnumImgViewMode m_EnumImgViewMode;

        //サムネイルデータリスト ALL
        private List<ThumbnailData> m_thumbnailListALL;

        //サムネイルデータリスト 表示用サムネイル Index
        private List<int> m_thumbnailIdxListDISP;

        //ソート前サムネイルデータリスト 表示用サムネイル Index
        private List<int> m_thumbnailIdxListDISPNoSort;

        //表示専用のサムネイルデータクラス
        private class ThumbnailData
        {
            /// <summary>
            /// Mark set by the first pass of DeleteSelectedThumbnail. The second pass removes every
            /// marked entry from the full list.
            /// </summary>
            public bool needDelete;
            /// <summary>
            /// Position given at creation: the list count at that moment for AddFile, or the insert
            /// position for InsertFile. It is not updated when other entries are inserted or
            /// removed, so it can differ from the entry's current position.
            /// </summary>
            public int index;
            public string fullPath;
            /// <summary>
            /// PrepareThumbData never returns an entry whose image failed Initialize, so every
            /// stored entry has a non-null image.
            /// </summary>
            public EDSDKImage image;
            /// <summary>
            /// Selection and focus are per-entry flags, so several entries can carry them at once.
            /// SetFocus is the method that leaves focus on a single entry.
            /// </summary>
            public bool isSelected;
            public bool isFocused;
            /// <summary>
            /// Read and written only through the Check property. PrepareThumbData does not set it,
            /// so it starts at the default false.
            /// </summary>
            public bool isChecked;

            /// <summary>
            /// Copied from the image's MacData flag. The four verify filters in CreateDispThumbList
            /// only show entries with this flag set.
            /// </summary>
            public bool hasVerifyData;
            /// <summary>
            /// Copied from the image's EncData flag. An entry with this flag is verified only after
            /// it has been decrypted, and only such entries can pass the XMCID checks.
            /// </summary>
            public bool hasEncData;


            //復号済みか
            public bool isDecrypted;
            //復号中か
            public bool decrypting;

            /// <summary>
            /// Set only when the device's VerifyImage call succeeds. VerifyImage(int) skips entries
            /// that already have it, so a result is produced once per entry until
            /// InitializeThumbnail replaces the entry.
            /// </summary>
            public bool isVerified;
            /// <summary>
            /// Raw result code written by the device. The filters compare it with 0 and 0xB006 to
            /// split verified entries into three groups: the OK group, the NG group, and all
            /// remaining codes.
            /// </summary>
            public uint verifyResult;
            /// <summary>
            /// Detail list written by the device and then merged by VerifyImage(int), so the
            /// image-object kinds appear at most once.
            /// </summary>
            public EdsSecVerifyResultDesc verifyResultDesc;
        }

        /// <summary>
        /// Keeps resultCount 0. VerifyResultDesc returns it when there is no current entry.
        /// </summary>
        private EdsSecVerifyResultDesc m_emptyResultDesc;

        /// <summary>
        /// Runs once, for Instance. CreateDispThumbList on the still-empty lists leaves m_index at
        /// 0.
        /// </summary>
        private MainController()
        {
            m_cardDevice = EDSSecCardDevice.Instance;

            m_thumbnailListALL = new List<ThumbnailData>();
            m_thumbnailIdxListDISP = new List<int>();
            m_thumbnailIdxListDISPNoSort = new List<int>();

            m_index = 0;
            CreateDispThumbList();

            m_emptyResultDesc.resultCount = 0;

            // Copies the resource into a Bitmap. ThumbnailBitmap hands this out for any entry
            // whose image has no bitmap yet.
            m_questionBitmap = new Bitmap(Properties.Resources.W_question_L);
        }

        ~MainController() 
        {

        }

        //読み込んでいる画像とXMCIDが合致しているかを判定する
        public bool IsSameXMCID()
        {
            // Checks run in order: card connection, then HasEncData of the current display entry,
            // then the XMCID match. When there is no current entry, HasEncData is false, so the
            // result is false.
            if (!m_cardDevice.ValidConnection) return false; 
            if (!HasEncData) return false;

            ThumbnailData thumbnail = null;
            // Only the lookup of the current entry is locked. The XMCID comparison runs after the
            // lock is released.
            lock (this)
            {
                if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                {
                    thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                }
            }

            if (null != thumbnail && thumbnail.image.XMCID == m_cardDevice.XMCID)
            {
                return true;
            }
            return false;        
        }

        //与えられたXMCIDが合致しているかを判定する
        public bool IsSameXMCID(bool inHasEncData, uint inXMCID)
        {
            // Same test as the parameterless overload, but on values the caller passes.
            // CreateDispThumbList uses it for the OnlyDecryptoOK filter, so that filter reflects
            // the card connection at the moment the list is rebuilt.
            if (!m_cardDevice.ValidConnection) { return false; }
            if (!inHasEncData) { return false; }

            if (inXMCID == m_cardDevice.XMCID)
            {
                return true;
            }
            return false;
        }


        //復号が必要なサムネイルかどうか？
        public bool IsNeedDecryptoThumbnail(string inFullPath)
        {
            // Returns true only when all of these hold: the path matches a displayed entry
            // case-insensitively, the entry is encrypted, it carries the card's XMCID, it is not
            // yet decrypted, and LoginStatus is true. A path that is only in the full list because
            // the filter hides it returns false. This search takes no lock.
            bool bRet = false;
            ThumbnailData contents = null;
            int i;
            int j = -1;
            for (i = 0; i < m_thumbnailIdxListDISP.Count; i++)
            {
                contents = m_thumbnailListALL[m_thumbnailIdxListDISP[i]];
                if (string.Compare(inFullPath, contents.fullPath, true) == 0)
                {
                    j = i;
                    break;
                }
            }
            // The -1 test is needed because when no path matches, contents still holds the last
            // entry examined. Without the test, that unrelated entry's flags would decide the
            // result.
            if (-1 != j
            &&  null != contents
            &&  contents.hasEncData 
            &&  contents.image.XMCID == m_cardDevice.XMCID
            &&  LoginStatus
            &&  !contents.isDecrypted)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Searches the full list, not the display list, so hidden entries are found too. Returns
        /// the first case-insensitive match, or null.
        /// </summary>
        private ThumbnailData GetThumbnailDataFromPath(string inFullPath)
        {
            ThumbnailData thumbnail = null;
            int i;
            int cnt = m_thumbnailListALL.Count;
            lock (this)
            {
                for (i = 0; i < cnt; i++)
                {
                    if (string.Compare(inFullPath, m_thumbnailListALL[i].fullPath, true) == 0)
                    {
                        thumbnail = m_thumbnailListALL[i];
                        break;
                    }
                }
            }
            return thumbnail;
        }

        //inFilePathのファイルを処理できるか？
        public bool CheckFile(string inFilePath)
        {
            // A file is accepted when it exists, its extension is one of five image types compared
            // case-insensitively (so "a.jpg" matches ".JPG"), and its path is not already in the
            // full list. A path that differs only in letter case counts as already present.
            bool bRet = false;

            lock (this)
            {
                if (File.Exists(inFilePath))
                {
                    string ext = Path.GetExtension(inFilePath);
                    if (   string.Compare(ext, ".JPG", true) == 0
                        || string.Compare(ext, ".JPEG", true) == 0
                        || string.Compare(ext, ".CR2", true) == 0
                        || string.Compare(ext, ".TIFF", true) == 0
                        || string.Compare(ext, ".TIF", true) == 0
                    )
                    {
                        int cnt = m_thumbnailListALL.Count;
                        int i;
                        for (i = 0; i < cnt; i++)
                        {
                            if (string.Compare(inFilePath, m_thumbnailListALL[i].fullPath, true) == 0)
                            {
                                break;
                            }
                        }
                        // i reaches cnt only when the loop ran to the end without a match; a break
                        // leaves i below cnt.
                        if (i == cnt)
                        {
                            bRet = true;
                        }
                    }
                }
            }
            return bRet;
        }

        //inFilePathのファイルを処理できるようにデータを作る
        private ThumbnailData PrepareThumbData(int index, string inFilePath)
        {
            // Builds a new entry with all flags cleared, then loads its image. Returns null when
            // the image cannot be initialized, so callers must check before storing the entry.
            ThumbnailData t = new ThumbnailData();
            t.index = index;
            t.needDelete = false;
            t.fullPath = inFilePath;
            t.isSelected = false;
            t.isFocused = false;
            t.hasVerifyData = false;
            t.hasEncData = false;
            t.isDecrypted = false;
            t.decrypting = false;
            t.isVerified = false;
            t.verifyResult = 0;
            t.image = new EDSDKImage(inFilePath);
            bool bRet = t.image.Initialize();
            if (!bRet) return null;

            // The two data flags are read from the image only after Initialize has succeeded.
            t.hasVerifyData = t.image.MacData;
            t.hasEncData = t.image.EncData;

            return t;
        }

        //inFilePathのファイルをindexの位置に挿入する
        public bool InsertFile(int index, string inFilePath)
        {
            bool bRet = true;
            lock (this)
            {
                ThumbnailData thumbnail = PrepareThumbData(index, inFilePath);
                // A negative index leaves the list unchanged, but true is still returned. A file
                // that cannot be initialized is not inserted, and false is returned.
                bRet = thumbnail != null;
                if (index >= 0 && bRet)
                {
                    // The display list is not updated here. Until CreateDispThumbList runs, its
                    // values at or above index refer to different entries than before the insert.
                    m_thumbnailListALL.Insert(index, thumbnail);
                }
            }
            return bRet;
        }

        //inFilePathのファイルを処理できるならリストに追加する    
        public bool AddFile(string inFilePath)
        {
            // Returns true in every case, including when CheckFile rejects the path or the image
            // cannot be initialized.
            bool bRet = true;
            lock (this)
            {
                // CheckFile takes the same lock again, which the re-entrant lock allows. The
                // duplicate check and the add therefore happen without another thread adding the
                // same path in between.
                if (CheckFile(inFilePath))
                {
                    // The new entry's index equals its position at the end of the full list.
                    int index = m_thumbnailListALL.Count;

                    ThumbnailData thumbnail = PrepareThumbData(index, inFilePath);

                    // A file whose image cannot be initialized is not added.
                    if (thumbnail != null) m_thumbnailListALL.Add(thumbnail);
                }
            }
            return bRet;
        }
        //サムネイルリストの数を返す
        public int ThumbnailCount()
        {
            // Counts the filtered display list, so it can be smaller than AllThumbnailCount.
            // Display positions used by the other methods run from 0 to this count minus one.
            return m_thumbnailIdxListDISP.Count;
        }
        public int AllThumbnailCount()
        {
            int cnt = 0;
            lock (this)
            {
                cnt = m_thumbnailListALL.Count;
            }
            return cnt;
        }
        //指定したFilePathのインデックスを返す
        public int DispIndexFromFilePath(string inFilePath)
        {
            // Returns a position in the display list, not in the full list. Returns -1 when the
            // path is hidden by the filter or absent.
            int ret = -1;
            for (int i = 0; i < m_thumbnailIdxListDISP.Count; i++)
            {
                if (string.Compare(inFilePath, m_thumbnailListALL[m_thumbnailIdxListDISP[i]].fullPath, true) == 0)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
        //指定したindexのfile pathを返す
        public string FilePathFromIndex(int index)
        {
            // Returns an empty string for a position past the end. The position must not be
            // negative.
            if (index >= m_thumbnailIdxListDISP.Count)
            {
                return "";
            }
            else
            {
                if (m_ThumbSortMode == EnumThumbSortMode.kEnumThumbSortMode_FileName)
                {
                    return m_thumbnailListALL[m_thumbnailIdxListDISP[index]].fullPath;
                }
                else
                {
                    return m_thumbnailListALL[m_thumbnailIdxListDISP[index]].fullPath;
                }
            }
        }

        //復号できるファイルか？
        public bool CheckDecryptable(string inFilePath)
        {
            // Works on the file on disk rather than on a loaded entry. It opens a read stream,
            // creates an image reference, reads the XMCID from the stream and the offset from the
            // reference. The result is true only when every call succeeds, the offset is non-zero
            // and the XMCID equals the card device's; login state and connection are not
            // consulted.
            bool bRet = false;
            uint err = 0;

            IntPtr srcstm = IntPtr.Zero;
            IntPtr imageRef = IntPtr.Zero;
            err = LibraryCom.EdsCreateFileStream(
                        inFilePath
                        , EDSDKOriginal.EdsFileCreateDisposition.OpenExisting
                        , EDSDKOriginal.EdsAccess.Read, out srcstm);
            if (0 == err && IntPtr.Zero != srcstm)
            {
                err = LibraryCom.EdsCreateImageRef(srcstm, out imageRef);
                if (0 == err && IntPtr.Zero != imageRef)
                {
                    uint diskid = 0, offset = 0;
                    err = LibraryCom.GetXMCID(srcstm, out diskid);
                    if (0 == err)
                    {
                        err = LibraryCom.GetEncDataOffset(imageRef, out offset);
                        if (0 == err && 0 != offset && diskid == m_cardDevice.XMCID)
                        {
                            bRet = true;
                        }

                    }
                }
            }
            // Both handles are released on every path, including when an earlier call failed and
            // the later handle was never created.
            if (IntPtr.Zero != srcstm) EDSDKOriginal.EdsRelease(srcstm);
            srcstm = IntPtr.Zero;
            if (IntPtr.Zero != imageRef) EDSDKOriginal.EdsRelease(imageRef);
            imageRef = IntPtr.Zero;

            return bRet;
        }

        //アクティブなサムネイルのインデックスリストを作成して返す
        public int[] SelectedThumbnailIndexList()
        {
            // Counts first so the array is exactly sized, then fills it. The values are display
            // positions: with display list [4, 0, 2] and entries 0 and 2 selected, the result is
            // [1, 2]. Selected entries hidden by the filter are left out.
            int ii;
            int total = 0;
            int[] result = null;
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        total++;
                    }
                }
                result = new int[total];
                int nextidx = 0;
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        result[nextidx] = ii;
                        nextidx++;
                    }
                }
            }
            return result;
        }

        //選択されているサムネイルのリストを返す
        public string[] SelectedThumbnailStringList()
        {
            // Same two-pass shape as SelectedThumbnailIndexList, but it yields full paths in
            // display order.
            int ii;
            int total = 0;
            string[] result = null;
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        total++;
                    }
                }
                result = new string[total];
                int nextidx = 0;
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        result[nextidx] = m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].fullPath;
                        nextidx++;
                    }
                }
            }
            return result;
        }

        //追加した全サムネイルのリストを返す
        public string[] AllThumbnailList()
        {
            // Follows the full list in the order files were added, ignoring both the view filter
            // and the sort mode. A new array is built on each call.
            int ii;
            string[] result = null;
            lock (this)
            {
                result = new string[m_thumbnailListALL.Count];
                for (ii = 0; ii < m_thumbnailListALL.Count; ii++)
                {
                    result[ii] = m_thumbnailListALL[ii].fullPath;
                }
            }
            return result;
        }

        //追加した全サムネイルのリストを返す
        public List<string> AllThumbnailArray()
        {
            int ii;
            // List form of AllThumbnailList. A new list is built each call, so changing it does
            // not affect the stored entries.
            List<string> imgList = new List<string>();
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailListALL.Count; ii++)
                {
                    imgList.Add(m_thumbnailListALL[ii].fullPath);
                }
            }
            return imgList;
        }

        //一覧にあるサムネイルのリストを返す
        public string[] DispThumbnailList()
        {
            // Follows the display list, so the paths come out filtered and, in file-name mode,
            // sorted.
            int ii;
            string[] result = null;
            lock (this)
            {
                result = new string[m_thumbnailIdxListDISP.Count];
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    result[ii] = m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].fullPath;
                }
            }
            return result;
        }

        //一覧にあるサムネイルのリストを返す
        public List<string> DispThumbnailArray()
        {
            int ii;
            // List form of DispThumbnailList, in the same filtered and sorted order.
            List<string> imgList = new List<string>();
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    imgList.Add(m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].fullPath);
                }
            }
            return imgList;
        }

        //選択されているサムネイルのリストを返す
        public string[] SelectedThumbnailList()
        {
            // Gives the same result as SelectedThumbnailStringList: the selected displayed entries
            // in display order.
            int ii;
            int total = 0;
            string[] result = null;
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        total++;
                    }
                }
                result = new string[total];
                int nextidx = 0;
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected)
                    {
                        result[nextidx] = m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].fullPath;
                        nextidx++;
                    }
                }
            }
            return result;
        }

        //選択されているサムネイルのリストを返す
        public List<string> SelectedThumbnailArray()
        {
            int ii;
            // List form of the selected paths. Selected entries hidden by the filter are left out.
            List<string> imgList = new List<string>();
            lock (this)
            {
                for (ii = 0; ii < m_thumbnailIdxListDISP.Count; ii++)
                {
                    if (m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].isSelected) 
                    {
                        imgList.Add(m_thumbnailListALL[m_thumbnailIdxListDISP[ii]].fullPath);
                    }
                }
            }
            return imgList;
        }


        //FocusedTrueのファイル名を返す
        public string GetFocusedFileName()
        {
            // Walks the display list and returns the first focused entry's path. Returns an empty
            // string when nothing is focused or the focused entry is hidden by the filter. No lock
            // is taken.
            string result = "";

            int i;
            int cnt = m_thumbnailIdxListDISP.Count;
            for (i = 0; i < cnt; i++)
            {
                int idx = m_thumbnailIdxListDISP[i];
                // Display indices past the end of the full list are skipped. They occur when
                // entries were removed and the display list has not been rebuilt yet.
                if (idx < m_thumbnailListALL.Count)
                {
                    if (true == m_thumbnailListALL[idx].isFocused)
                    {
                        result = m_thumbnailListALL[idx].fullPath;
                        break;
                    }
                }
            }
            return result;
        }

        //フォーカスのある画像を返す
        public Bitmap GetFocusedImage()
        {
            return null;
        }

        //指定したファイル名のインデックスを返す
        public int GetIndexFromFileName(string inSearchFilename)
        {
            // Returns the display position of the first case-insensitive match, like
            // DispIndexFromFilePath. Unlike that method, it skips display indices that are out of
            // range for the full list instead of indexing with them.
            int ret = -1;
            string filename = "";

            int i;
            int cnt = m_thumbnailIdxListDISP.Count;
            for (i = 0; i < cnt; i++)
            {
                int idx = m_thumbnailIdxListDISP[i];
                if (idx < m_thumbnailListALL.Count)
                {
                    filename = m_thumbnailListALL[idx].fullPath;
                    if (string.Compare(filename, inSearchFilename, true) == 0)
                    {
                        ret = i;
                        break;
                    }
                }
            }
            return ret;
        }

        //引数のファイル名のフォーカスをON 他のフォーカスがあるものは解除
        //Focused Trueの画像があるならTrueを返す
        public bool SetFocus(string filename)
        {
            bool bRet = false;


            int i;
            int focusedIndex = -1;
            int findIndex = -1;
            // Works on the full list, so hidden entries can be found and focused. The scan clears
            // every focus flag; then the matched entry is focused and true is returned. With no
            // match, the previously focused entry is focused again (the last one in list order if
            // several were) and false is returned.
            lock (this)
            {
                int cnt = m_thumbnailListALL.Count;
                for (i = 0; i < cnt; i++)
                {
                    if (true == m_thumbnailListALL[i].isFocused)
                    {
                        focusedIndex = i;
                    }
                    if (string.Compare(filename, m_thumbnailListALL[i].fullPath, true) == 0)
                    {
                        findIndex = i;
                    }
                    m_thumbnailListALL[i].isFocused = false;
                }
                if (-1 != findIndex)
                {
                    m_thumbnailListALL[findIndex].isFocused = true;
                    bRet = true;
                }
                else if (-1 != focusedIndex)
                {
                    m_thumbnailListALL[focusedIndex].isFocused = true;
                }
            }
            return bRet;
        }

        //指定した範囲のサムネイルを選択する
        public void SelectMultiThumbnail(int startIndex, int endIndex)
        {
            // Selects display positions startIndex through endIndex inclusive, skipping positions
            // outside the display list. Existing selections are kept, and nothing happens when
            // startIndex is greater than endIndex. Example: with 5 displayed entries, (3, 8)
            // selects positions 3 and 4.
            int i;
            lock (this)
            {
                for (i = startIndex; i <= endIndex; i++)
                {
                    if (i >= 0 && i < m_thumbnailIdxListDISP.Count)
                    {
                        m_thumbnailListALL[m_thumbnailIdxListDISP[i]].isSelected = true;
                    }
                }
            }
        }

        //表示中のすべてのサムネイルを選択する
        public void SelectAllThumbnail()
        {
            // Only displayed entries are selected; hidden entries keep their flags.
            int i;
            lock (this)
            {
                for (i = 0; i < m_thumbnailIdxListDISP.Count; i++)
                {
                    m_thumbnailListALL[m_thumbnailIdxListDISP[i]].isSelected = true;
                }
            }

        }

        //指定したindexのフォーカスと選択をONにする
        public void SetFocusItemIndex(int focusIndex)
        {
            // A position equal to the count, such as the old last position after the last entry
            // was removed, is moved back by one. With 4 displayed entries, 4 becomes 3. With none,
            // 0 becomes -1 and the method returns.
            if (focusIndex == m_thumbnailIdxListDISP.Count)
            {
                focusIndex--;
            }
            if (focusIndex < 0 || focusIndex >= m_thumbnailIdxListDISP.Count)
            {
                return;
            }
            // Sets focus and selection on this entry without clearing other entries' flags.
            int i = m_thumbnailIdxListDISP[focusIndex];
            if (i < m_thumbnailListALL.Count)
            {
                m_thumbnailListALL[i].isFocused = true;
                m_thumbnailListALL[i].isSelected = true;
            }
        }

        //指定したindexのフォーカスをClearにする
        public void ClearFocusWithIndex(int focusIndex)
        {
            // The position must be a valid display position. Only the full-list range is checked,
            // and only after the lookup.
            int i = m_thumbnailIdxListDISP[focusIndex];
            if (i < m_thumbnailListALL.Count)
            {
                m_thumbnailListALL[i].isFocused = false;
            }
        }


        //すべてのフォーカスをクリアする
        public void ClearAllFocusAndSelected()
        {
            // Clears the whole full list, including entries hidden by the filter, whereas
            // UnSelectAllThumbnail touches only displayed entries. No lock is taken.
            for (int i = 0; i < m_thumbnailListALL.Count; i++)
            {
                m_thumbnailListALL[i].isFocused = false;
                m_thumbnailListALL[i].isSelected = false;
            }
        }

        //ファイルパスを指定して、サムネイルを再描画する
        public void InitializeThumbnail(string inFilePath)
        {
            int j;
            int cnt;
            //サムネイルの一覧から外部でエクスポートしてきた画像のサムネイルを
            //再描画可能な状態にする
            cnt = m_thumbnailIdxListDISP.Count;
            // Scans display positions and stops at the first matching path, so a file hidden by
            // the filter is not refreshed. The new entry ends up at the same full-list position as
            // the old one, so existing display indices still point at it afterwards.
            for (j = 0; j < cnt; j++)
            {
                int index = m_thumbnailIdxListDISP[j];
                // Guards against stale display indices before the full list is indexed.
                if (index < 0) continue;
                if (index >= m_thumbnailListALL.Count) continue;
                ThumbnailData thumbnail = m_thumbnailListALL[index];
                // index here is a position in the full list. The fresh entry is inserted in front
                // of the old one, which moves the old one to index + 1 before it is removed and
                // its image released. The new entry re-reads the file, so its verify and decrypt
                // flags start out cleared. When the file cannot be read again, the old one stays.
                if (0 == string.Compare(inFilePath, thumbnail.fullPath, true))
                {
                    //見つけた！！
                    //新しいデータを作成し
                    if (!InsertFile(index, inFilePath)) break;
                    //古いデータを削除する
                    thumbnail.image.DisposeAll();
                    m_thumbnailListALL.RemoveAt(index + 1);
                    break;
                }
            }
        }

        //選択されているサムネイルを削除
        public void DeleteSelectedThumbnail()
        {
            // Deletion runs in two passes under one lock: first the selected displayed entries are
            // marked, then the full list is swept. Selected entries hidden by the filter are not
            // marked and stay. The display list is not rebuilt here.
            lock (this)
            {
                //1回目は選択されているものに削除フラグを立てる
                int i;
                int searchIndex;
                for (i = 0; i < m_thumbnailIdxListDISP.Count; i++)
                {
                    searchIndex = m_thumbnailIdxListDISP[i];
                    if (searchIndex >= m_thumbnailListALL.Count) continue;

                    if (m_thumbnailListALL[searchIndex].isSelected)
                    {
                        m_thumbnailListALL[searchIndex].needDelete = true;
                    }
                }

                //2回目はDelflagを使って削除操作をする
                i = 0;
                if (m_thumbnailListALL.Count > 0)
                {
                    // The position advances only when nothing was removed, because RemoveAt shifts
                    // the next entry into position i. Example: [A, B, C] with A and B marked
                    // removes A at 0, finds B now at 0 and removes it, then keeps C.
                    while (i < m_thumbnailListALL.Count)
                    {
                        if (m_thumbnailListALL[i].needDelete)
                        {
                            // DisposeAll is called on each removed entry's image before the entry
                            // leaves the list.
                            m_thumbnailListALL[i].image.DisposeAll();
                            m_thumbnailListALL.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
        }


        //すべてのサムネイルの選択フラグをオフにする
        public void UnSelectAllThumbnail()
        {
            int i;
            lock (this)
            {
                // Only displayed entries lose their selection; ClearAllFocusAndSelected covers
                // hidden ones too.
                for (i = 0; i < m_thumbnailIdxListDISP.Count; i++)
                {
                    m_thumbnailListALL[m_thumbnailIdxListDISP[i]].isSelected = false;
                }
            }
        }

        //inFilePathの画像を検証する
        public uint VerifyImage(string inFilePath)
        {
            int j;
            int i = -1;
            ThumbnailData thumbnail;

            // Finds the path's display position case-insensitively and without a lock, then hands
            // it to VerifyImage(int), which looks the entry up again under the lock.
            for (j = 0; j < m_thumbnailIdxListDISP.Count; j++)
            {
                thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[j]];
                if (0 == string.Compare(inFilePath, thumbnail.fullPath, true))
                {
                    i = j;
                    break;
                }
            }
            //見つからなかった場合はオブジェクトが見つからないとエラーを返す
            if (-1 == i)
            {
                // VerifyImage(int) returns the same code for a position past the end of the
                // display list.
                return 0x60;
            }
            else
            {
                return VerifyImage(i);
            }
        }

        //同じオブジェクトとみなせるIDかどうかを判定する
        private bool IsAssumedSameObjectID(EdsSecObject id1, EdsSecObject id2)
        {
            // The four image-object kinds listed here count as one object, so any pair drawn from
            // them returns true. Any other ID returns false, even when compared with itself, so
            // VerifyImage(int) never merges such detail entries.
            bool bRet = false;
            switch (id1)
            {
                case EdsSecObject.kEdsSecObject_MainImage:
                case EdsSecObject.kEdsSecObject_DCFThumbnail:
                case EdsSecObject.kEdsSecObject_EmbeddedJPEG:
                case EdsSecObject.kEdsSecObject_RAWThumbnail:
                    switch (id2)
                    {
                        case EdsSecObject.kEdsSecObject_MainImage:
                        case EdsSecObject.kEdsSecObject_DCFThumbnail:
                        case EdsSecObject.kEdsSecObject_EmbeddedJPEG:
                        case EdsSecObject.kEdsSecObject_RAWThumbnail:
                            bRet = true;
                            break;
                    }
                    break;
            }

            return bRet;
        }
        
        //inIndex番目の画像を検証する
        public uint VerifyImage(int index)
        {
            // Returns 0 without doing anything when the entry is already verified. It also returns
            // 0 when an encrypted entry has not been decrypted yet, so a zero return does not
            // prove a result exists; IsVerified tells the cases apart. The index must not be
            // negative.
            uint err = 0;
            lock (this)
            {
                if (index < m_thumbnailIdxListDISP.Count)
                {
                    ThumbnailData thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[index]];

                    // Not has verify result
                    if (!thumbnail.isVerified)
                    {
                        IntPtr tSrcStream = IntPtr.Zero;
                        bool bVerifyNext = true;

                        // Encrypted entries are verified on decrypted data, which the card device
                        // produces again into a new memory stream from the image's source stream.
                        // Entries without encrypted data use the image's own source stream
                        // directly.
                        if (thumbnail.hasEncData)
                        {
                            // EncData 有る場合は、EncData を復号した後のデータを使用する

                            // Not has Decoded EncData
                            if (!thumbnail.isDecrypted )
                            {
                                // 復号されていない場合は検証しない
                                bVerifyNext = false;
                            }
                            else
                            {
                                // EncData を復号したデータを使用する
                                err = LibraryCom.EdsCreateMemoryStream(0, out tSrcStream);
                                if (0 == err)
                                {
                                    IntPtr tImageStream = thumbnail.image.CreateSrcStream();
                                    // The image's source stream is handed back right after
                                    // decryption. Only the memory stream with the decrypted data
                                    // is kept for verification.
                                    err = m_cardDevice.Decription(tImageStream, EdsSecObject.kEdsSecObject_All, tSrcStream);
                                    thumbnail.image.ReleaseSrcStream(tImageStream);
                                    // Without the plain data there is nothing to verify, and the
                                    // decryption error is returned.
                                    bVerifyNext = (0 == err);
                                }
                            }
                        }
                        else
                        {
                            // EncData 無い場合は、Impで取得した画像データを使用する
                            tSrcStream = thumbnail.image.CreateSrcStream();
                        }

                        // VerifyImage Next
                        if (bVerifyNext && tSrcStream != IntPtr.Zero)
                        {
                            // The device writes the result straight into the entry's fields. On
                            // failure isVerified stays false, so a later call tries again, and the
                            // error code is returned to the caller.
                            err = m_cardDevice.VerifyImage(tSrcStream, out thumbnail.verifyResult, out thumbnail.verifyResultDesc);
                            if (0 == err)
                            {
                                thumbnail.isVerified = true;

                                //同じとみなせるIDの結果をまとめる
                                EdsSecObjectIDError[] result = new EdsSecObjectIDError[128];
                                // Each detail entry is kept only if no already-kept entry counts
                                // as the same object. Example: objects [MainImage, DCFThumbnail,
                                // other, EmbeddedJPEG] become [MainImage, other], each with the
                                // first one's error data. The new array has room for 128 entries.
                                uint validNum = 0;
                                for(int ii = 0;ii<thumbnail.verifyResultDesc.resultCount;ii++)
                                {
                                    uint nextobjectid = thumbnail.verifyResultDesc.result[ii].objectID;
                                    int mergedIndex =0;
                                    for(;mergedIndex<validNum;mergedIndex++)
                                    {
                                        if (true == IsAssumedSameObjectID((EdsSecObject)result[mergedIndex].objectID, (EdsSecObject)nextobjectid))
                                        {
                                            break;
                                        }
                                    }
                                    // mergedIndex reaches validNum only when no kept entry
                                    // matched.
                                    if (mergedIndex == validNum)
                                    {
                                        //同じIDが存在しないのでいれる
                                        result[validNum] = thumbnail.verifyResultDesc.result[ii];
                                        validNum++;
                                    }
                                    //else 同じIDが存在しているので捨てる
                                }
                                // The merged array replaces the device's array, and resultCount is
                                // lowered to match. VerifyResultDesc therefore only ever exposes
                                // merged entries.
                                thumbnail.verifyResultDesc.result = result;
                                thumbnail.verifyResultDesc.resultCount = validNum;
                            }
                        }

                        // Release
                        if (tSrcStream != IntPtr.Zero)
                        {
                            // Releases whichever stream was obtained, the decrypted memory stream
                            // or the image's source stream, on success and on failure alike.
                            LibraryCom.EdsRelease(tSrcStream);
                        }

                    }

                }
                else
                {
                    err = 0x60;
                }
            }
            return err;
        }





        //指定した画像ファイルを復号して置き換える
        public uint DecryptoThumbnail(string inFullPath)
        {
            // Reads the file from disk again and decrypts only its DCF thumbnail object into a
            // memory stream. When the path is in the full list, it builds that entry's thumbnail
            // bitmap from the stream and marks the entry decrypted.
            uint err = 0;

            Bitmap image = null;
            IntPtr srcstm = IntPtr.Zero;
            IntPtr dststm = IntPtr.Zero;

            lock (this)
            {
                err = LibraryCom.EdsCreateFileStream(
                        inFullPath
                        , EDSDKOriginal.EdsFileCreateDisposition.OpenExisting
                        , EDSDKOriginal.EdsAccess.Read, out srcstm);
                if (0 == err)
                {
                    err = LibraryCom.EdsCreateMemoryStream(0, out dststm);
                }
                if (0 == err)
                {
                    err = m_cardDevice.Decription(srcstm, EdsSecObject.kEdsSecObject_DCFThumbnail, dststm);
                }

                if (0 == err)
                {
                    // GetThumbnailDataFromPath takes the lock again on the same thread, which the
                    // re-entrant lock allows. A path not in the full list leaves err at 0 and
                    // changes nothing.
                    ThumbnailData thumbnail = GetThumbnailDataFromPath(inFullPath);
                    if (null != thumbnail)
                    {
                        // 有効矩形
                        LibraryCom.EdsSecThumbnailValidRect validRect = new LibraryCom.EdsSecThumbnailValidRect();
                        // The error from reading the valid rectangle replaces err. When that read
                        // fails, the method returns its error even though the default rectangle is
                        // used and the entry is still marked decrypted below.
                        err = thumbnail.image.GetThumbnailValidRect(ref validRect);
                        Rectangle rect = new Rectangle(0, 7, 160, 106);
                        if (0 == err)
                        {
                            // The rectangle's edges are inclusive, hence the +1: Left 0 and Right
                            // 159 give a width of 160.
                            rect = new Rectangle(
                                validRect.Left
                                , validRect.Top
                                , validRect.Right - validRect.Left + 1
                                , validRect.Bottom - validRect.Top + 1);
                        }

                        // イメージ生成
                        image = thumbnail.image.ImageFromStreamWithEffectiveRect(dststm
                                                            , EDSDKOriginal.EdsImageSource.FullView
                                                            , rect);
                        // A null image keeps the previous bitmap, yet the flags below are still
                        // set.
                        if (null != image)
                        {
                            thumbnail.image.Bitmap = image;
                        }

                        // Clears the in-progress flag set through Decrypting and marks the entry,
                        // so IsNeedDecryptoThumbnail stops reporting it. Setting LoginStatus to
                        // false undoes both.
                        thumbnail.decrypting = false;
                        thumbnail.isDecrypted = true;
                    }
                }

                // Both streams are released inside the lock on every path.
                if (IntPtr.Zero != srcstm) LibraryCom.EdsRelease(srcstm);
                if (IntPtr.Zero != dststm) LibraryCom.EdsRelease(dststm);
            }


            return err;
        }


        //指定した画像ファイルを復号して返す
        public Bitmap DecryptoPreview(string inFullPath)
        {
            // Decrypts every object of the file into a memory stream and returns a new bitmap
            // without touching any entry. Returns null when any step fails.
            uint err = 0;

            Bitmap image = null;
            IntPtr srcstm = IntPtr.Zero;
            IntPtr dststm = IntPtr.Zero;

            lock (this)
            {
                err = LibraryCom.EdsCreateFileStream(
                        inFullPath
                        , EDSDKOriginal.EdsFileCreateDisposition.OpenExisting
                        , EDSDKOriginal.EdsAccess.Read, out srcstm);
                if (0 == err)
                {
                    err = LibraryCom.EdsCreateMemoryStream(0, out dststm);
                }
                if (0 == err)
                {
                    // Decrypts all objects, whereas DecryptoThumbnail decrypts only the DCF
                    // thumbnail, so the full picture can be built here.
                    err = m_cardDevice.Decription(srcstm, EdsSecObject.kEdsSecObject_All, dststm);
                }

                if (0 == err)
                {
                    // The JPEG test and the object that builds the bitmap come from the current
                    // entry (the Image property), not from inFullPath. The current position should
                    // therefore point at this file before the call. A JPEG is read at full view;
                    // any other format is read from its preview.
                    if (Image.IsJPEG)
                    {
                        image = Image.ImageFromStream(dststm, EDSDKOriginal.EdsImageSource.FullView);
                    }
                    else
                    {
                        image = Image.ImageFromStream(dststm, EDSDKOriginal.EdsImageSource.Preview);
                    }
                }

                if (IntPtr.Zero != srcstm) LibraryCom.EdsRelease(srcstm);
                if (IntPtr.Zero != dststm) LibraryCom.EdsRelease(dststm);
            }

            return image;
        }


        ///////////////////////////////////////////
        // 表示数のサムネイルリストを更新する
        ///////////////////////////////////////////

        public enum EnumImgViewMode : uint
        {
            /// <summary>
            /// Shows every entry.
            /// </summary>
            kEnumImgViewMode_All = 0,   //0にコンパチバイリティがあるようなので念のため0指定
            /// <summary>
            /// Verified entries with hasVerifyData set whose result is 0.
            /// </summary>
            kEnumImgViewMode_OnlyVerifyOK,
            /// <summary>
            /// Verified entries with hasVerifyData set whose result is 0xB006.
            /// </summary>
            kEnumImgViewMode_OnlyVerifyNG,
            /// <summary>
            /// Verified entries with hasVerifyData set whose result is neither 0 nor 0xB006.
            /// </summary>
            kEnumImgViewMode_OnlyVerifyOutside,
            /// <summary>
            /// Entries with hasVerifyData set that have not been verified yet.
            /// </summary>
            kEnumImgViewMode_OnlyNoVerify,
            /// <summary>
            /// Entries with encrypted data, whether decrypted or not.
            /// </summary>
            kEnumImgViewMode_OnlyEncrypto,
            /// <summary>
            /// Encrypted entries whose XMCID equals the connected card's; see IsSameXMCID(bool,
            /// uint).
            /// </summary>
            kEnumImgViewMode_OnlyDecryptoOK,
            
        }

        //写真リストのソートモード
        public enum EnumThumbSortMode : uint
        {
            /// <summary>
            /// Keeps the order in which files were added to the full list.
            /// </summary>
            kEnumThumbSortMode_Open = 0,
            /// <summary>
            /// Sorts case-insensitively by file name without folders, using SortThumbnailList.
            /// </summary>
            kEnumThumbSortMode_FileName = 1,
        }

        //写真一覧の表示モードを変更する
        public EnumImgViewMode ImageViewMode
        {
            get { return this.m_EnumImgViewMode; }
            // Rebuilds the display list at once, which can pull m_index back into range when fewer
            // entries pass the new filter.
            set 
            { 
                this.m_EnumImgViewMode = value;
                CreateDispThumbList();
            }
        }

        //サムネイルリストソート（クイックソート）
        private void SortThumbnailList(List <int> list, int first, int last)
        {
            // Quicksort over a list of full-list indices, comparing only the file names from
            // Path.GetFileName, case-insensitively. Only the order of the index list changes,
            // never the full list. Entries with equal names may come out in any order.
            int left, right;
            int pivot;

            left = first;
            right = last;
            // pivot holds a full-list index taken from the middle slot, so the pivot name stays
            // fixed even after swaps move that index elsewhere.
            pivot = list[(first + last) / 2];
            do
            {
                while (string.Compare(
                            Path.GetFileName(m_thumbnailListALL[pivot].fullPath)
                            , Path.GetFileName(m_thumbnailListALL[list[left]].fullPath), true) > 0)
                {
                    left++;
                }
                while (string.Compare(
                        Path.GetFileName(m_thumbnailListALL[list[right]].fullPath)
                        ,Path.GetFileName(m_thumbnailListALL[pivot].fullPath), true) > 0)
                {
                    right--;
                }
                // Example: names [b, a] with first 0 and last 1. The pivot is b and the scans stop
                // at 0 and 1. The pair is swapped to [a, b], leaving left at 1 and right at 0. The
                // next round breaks at once, and neither recursive condition holds.
                if (left >= right) break;
                int swap = list[left];
                list[left] = list[right];
                list[right] = swap;
                left++;
                right--;
            } while (true);
            // Recursion happens only on a side holding two or more entries. left - 1 and right + 1
            // bound the two sides after the last swap.
            if (first < (left - 1))
            {
                SortThumbnailList(list, first, left - 1);
            }
            if ((right + 1) < last)
            {
                SortThumbnailList(list, right + 1, last);
            }
        }

        //m_thumbnailListALL（すべてのサムネイル）から該当するModeのものをm_thumbnailIdxListDISP（サムネイルリストのインデックス）へ振り分ける
        public void CreateDispThumbList()
        {
            // Runs every entry, in full-list order, through the filter of the current view mode
            // and adds the passing positions to both index lists. Called by the constructor and
            // the ImageViewMode setter.
            int i;
            ThumbnailData thumbnail;
            int dispItemcount;
            lock (this)
            {
                // m_thumbnailIdxListDISP holds positions into m_thumbnailListALL, not entries. Any
                // add, insert or delete on the full list shifts those positions, so this list must
                // be rebuilt before display indices are used again.
                m_thumbnailIdxListDISP.Clear();
                m_thumbnailIdxListDISPNoSort.Clear();


                for (i = 0; i < m_thumbnailListALL.Count; i++)
                {
                    thumbnail = m_thumbnailListALL[i];
                    // A view mode value outside the enum matches no case, which leaves the display
                    // list empty.
                    switch(m_EnumImgViewMode)
                    {
                        case EnumImgViewMode.kEnumImgViewMode_All:
                            m_thumbnailIdxListDISP.Add(i);
                            m_thumbnailIdxListDISPNoSort.Add(i);
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyVerifyOK:
                            if (   thumbnail.hasVerifyData
                                && thumbnail.isVerified
                                && thumbnail.verifyResult == 0
                            )
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyVerifyNG:
                            if (thumbnail.hasVerifyData
                                && thumbnail.isVerified
                                && thumbnail.verifyResult == 0xB006)
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyVerifyOutside:
                            if (thumbnail.hasVerifyData
                                && thumbnail.isVerified
                                && thumbnail.verifyResult != 0
                                && thumbnail.verifyResult != 0xB006
                            )
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyNoVerify:
                            if (thumbnail.hasVerifyData
                                && !thumbnail.isVerified)
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyEncrypto:
                            if (thumbnail.hasEncData)
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                        case EnumImgViewMode.kEnumImgViewMode_OnlyDecryptoOK:
                            // Goes through IsSameXMCID(bool, uint), so with no card connected no
                            // entry passes this filter.
                            if (IsSameXMCID(thumbnail.hasEncData, thumbnail.image.XMCID))
                            {
                                m_thumbnailIdxListDISP.Add(i);
                                m_thumbnailIdxListDISPNoSort.Add(i);
                            }
                            break;
                    }
                }
                dispItemcount = m_thumbnailIdxListDISP.Count;
                // Only the display list is sorted. m_thumbnailIdxListDISPNoSort keeps the filter
                // order, which is the order files were added.
                if (m_ThumbSortMode == EnumThumbSortMode.kEnumThumbSortMode_FileName && dispItemcount >= 1)
                {
                    // The sort needs at least one entry, because it reads the middle slot of the
                    // range 0 to count minus one.
                    SortThumbnailList(m_thumbnailIdxListDISP, 0, dispItemcount - 1);
                }

                //範囲外にならないように　表示できない場合は1つ手前に移動する
                if (m_index >= m_thumbnailIdxListDISP.Count)
                {
                    // Example: with m_index 7 and 3 entries left, the position becomes 2. With no
                    // entries left it becomes -1, and the next check raises it to 0, so m_index is
                    // never negative afterwards even though position 0 does not exist.
                    m_index = m_thumbnailIdxListDISP.Count - 1;
                }
                if (m_index < 0)
                {
                    m_index = 0;
                }
            }
        }



        ////////////////////////////////////////////////////////////
        //カレント操作専用のデータを操作するメソッド
        ////////////////////////////////////////////////////////////
        //写真一覧でのカレントの画像のインデックス
        public int Index
        {
            get { return m_index; }
            // A value at or past the display count is ignored and m_index stays as it was. A
            // negative value is stored and then raised to 0. Example: with 5 displayed entries, 7
            // changes nothing and -3 gives 0.
            set
            { 
                if (value < m_thumbnailIdxListDISP.Count)
                {
                    m_index = value;
                }
                if (m_index < 0)
                {
                    m_index = 0;
                }
            }
        }

        //カレントの画像
        public EDSDKImage Image
        {
            // Returns the current entry's image, or null when m_index is outside the display list,
            // for instance when that list is empty.
            get
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    return thumbnail.image;
                }
                else
                {
                    return null;
                }
            }
        }

        //写真一覧でカレントクラスで表示しているビットマップ
        public Bitmap ThumbnailBitmap
        {
            // Null only when there is no current entry. An entry whose image has no bitmap yet
            // yields the placeholder question bitmap instead.
            get 
            {
                Bitmap bmp = null;
                int i;
                ThumbnailData thumbnail;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        i = m_thumbnailIdxListDISP[m_index];
                        // Also checks the full-list range, because a display index can be stale
                        // between a removal and the next rebuild.
                        if (m_thumbnailListALL.Count > i)
                        {
                            //タイミングによってここが入らないことがある。
                            thumbnail = m_thumbnailListALL[i];
                            bmp = thumbnail.image.Bitmap;
                            if (null == bmp)
                            {
                                bmp = m_questionBitmap;
                            }
                        }
                    }
                }
                return bmp; 
            }
        }

        //指定したIndexのファイル名を返す
        public string FileNameFromIndex(int index)
        {
            // Returns only the file-name part of the path. The position is not range-checked and
            // must be a valid display position.
            string filename = null;

            lock (this)
            {
                filename = Path.GetFileName(m_thumbnailListALL[m_thumbnailIdxListDISP[index]].fullPath);
            }
            return filename;
        }


        //カレントのファイル名を返す
        public string FullPath
        {
            // Returns null, not an empty string, when there is no current entry.
            get
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    return thumbnail.fullPath;
                }
                else
                {
                    return null;
                }
            }
        }

        //カレントのサムネイルのFocusフラグを返す
        public bool Focus
        {
            // The current entry is picked under the lock, but its flag is read or written after
            // the lock is released. Setting focus here changes only the current entry; other
            // entries keep theirs, unlike with SetFocus.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.isFocused;
                }
                return bRet;
            }
            // With no current entry the value is dropped.
            set
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    thumbnail.isFocused = value;
                }
            }
        }


        //カレントのサムネイルのSelectフラグを返す
        public bool Select
        {
            // Follows the same pattern as Focus, for the selection flag. Reads false and ignores
            // writes when there is no current entry.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.isSelected;
                }
                return bRet;
            }
            set
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    thumbnail.isSelected = value;
                }
            }
        }

        //カレントのサムネイルのCheckフラグを返す
        public bool Check
        {
            // Follows the same pattern, for isChecked, which only this property reads or writes.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.isChecked;
                }
                return bRet;
            }
            set
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    thumbnail.isChecked = value;
                }
            }
        }



        //指定した画像に撮影時署名が付いているかどうか
        public bool HasVerifyData
        {
            // False when there is no current entry, as well as when the image has no MacData.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.hasVerifyData;
                }
                return bRet;
            }
        }

        //指定した画像に暗号化対象のデータがあるかどうか
        public bool HasEncData
        {
            // IsSameXMCID() uses this as its second check, after the card connection.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.hasEncData;
                }
                return bRet;
            }
        }

        //指定した画像がすでに復号されたかどうか
        public bool IsDecrypted
        {
            // Set by DecryptoThumbnail and cleared when LoginStatus is set to false.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.isDecrypted;
                }
                return bRet;
            }
        }

        //カレントの指定した画像が復号中かどうか
        public bool Decrypting
        {
            // Set to true only through this setter; DecryptoThumbnail and logout clear it.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.decrypting;
                }
                return bRet;
            }
            set
            {
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    thumbnail.decrypting = value;
                }
            }
        }

        //カレントの指定した画像が検証済みかどうか
        public bool IsVerified
        {
            // Separates a real result from the 0 that VerifyResult also reports when nothing has
            // been verified.
            get
            {
                bool bRet = false;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    bRet = thumbnail.isVerified;
                }
                return bRet;
            }
        }

        //カレントの指定した画像の検証結果を返す
        public uint VerifyResult
        {
            // 0 is also returned when there is no current entry or it has not been verified, so
            // check IsVerified before relying on this value.
            get
            {
                uint dwRet = 0;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    dwRet = thumbnail.verifyResult;
                }
                return dwRet;
            }
        }
        //カレントの指定した画像の詳細結果を返す
        public EdsSecVerifyResultDesc VerifyResultDesc
        {
            // Returns the merged detail list from VerifyImage(int), or the empty description with
            // resultCount 0 when there is no current entry.
            get
            {
                EdsSecVerifyResultDesc desc = m_emptyResultDesc;
                ThumbnailData thumbnail = null;
                lock (this)
                {
                    if (m_index >= 0 && m_thumbnailIdxListDISP.Count > m_index)
                    {
                        thumbnail = m_thumbnailListALL[m_thumbnailIdxListDISP[m_index]];
                    }
                }
                if (null != thumbnail)
                {
                    desc = thumbnail.verifyResultDesc;
                }
                return desc;
            }
        }

        
        /// <summary>
        /// IsNeedDecryptoThumbnail reads this. Decrypted thumbnails are kept only while it stays
        /// true.
        /// </summary>
        private bool m_bLogin;
        public bool LoginStatus 
        { 
            get { return m_bLogin; }
            // Setting true only stores the flag. Setting false stores it first. Then, under the
            // lock, it clears every entry's decrypting flag and the decrypted flag of decrypted
            // entries, so those entries need decrypting again after the next login. The user name
            // is cleared last.
            set 
            {
                m_bLogin = value;
                if (false == m_bLogin)
                {
                    int i;
                    int cnt;
                    ThumbnailData thumbnail;
                    lock (this)
                    {
                        cnt = m_thumbnailListALL.Count;
                        for (i = 0; i < cnt; i++)
                        {
                            thumbnail = m_thumbnailListALL[i];
                            thumbnail.decrypting = false;
                            if (thumbnail.isDecrypted)
                            {
                                thumbnail.isDecrypted = false;
                                // DisposeThumbnail is called only for entries that were decrypted;
                                // the others keep their thumbnails.
                                thumbnail.image.DisposeThumbnail();
                            }
                        }
                    }
                    m_LoginUserName = "";
                }
            }
        }

        /// <summary>
        /// Cleared by the LoginStatus setter on logout; otherwise it changes only through
        /// LoginUserName.
        /// </summary>
        private string m_LoginUserName = "";
        public string LoginUserName
        {
            get { return m_LoginUserName; }
            set { m_LoginUserName = value; }
        }
 
    }
}
