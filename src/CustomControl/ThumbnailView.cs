/*
 * Shows a scrolling grid of thumbnails for a virtual list of ItemCount entries while creating only
 * a fixed pool of item controls, which the host must supply through the createItem delegate.
 * Virtual index i is served by pool slot i modulo the pool size. RenewRetrieveItem works out from
 * the active scroll bar's value which indices fall in view, positions their slots and queues for
 * RetrieveItem those slots that don't already record their index; the host handles RetrieveItem to
 * fill in images and tooltips. The queue is drained by Retrieve on the next timer tick or idle
 * pass, and only then does OnPaint redraw the items, copying each hidden child control's painting
 * into an off-screen bitmap. Mouse presses, arrow keys and the wheel move focus and selection
 * through ThumbnailItemUpdateEvent and SelectKeyControl, report each change through ItemUpdate,
 * and scroll with Seek or ScrollThumbnail before laying the items out again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomControl
{
    /// <summary>
    /// ThumbnailViewの概要の説明です。
    /// </summary>
    public class ThumbnailView : System.Windows.Forms.Control, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Vertical bar, used as the active scroll bar when items are laid out in rows that advance
        /// downward.
        /// </summary>
        private System.Windows.Forms.VScrollBar vScrollBar1;
        /// <summary>
        /// Horizontal bar, active when Horizontally is true and items fill columns that advance to
        /// the right.
        /// </summary>
        private System.Windows.Forms.HScrollBar hScrollBar1;
        /// <summary>
        /// Holds the tooltips that Retrieve attaches to each item's ToolTipArea when the
        /// RetrieveItem handler returns true.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Each tick runs Retrieve; it is switched on whenever work is queued or the control is
        /// resized, and Retrieve switches it off again.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set by ThumbnailView_Resize and cleared by Retrieve, which first re-seeks to the current
        /// first item so the layout follows the new size.
        /// </summary>
        private bool resized = false;
        /// <summary>
        /// 仮想スクリーン（ビットマップ）
        /// </summary>
        private Bitmap offScreen;

        /// <summary>
        /// サムネイルアイテム生成の delegate
        /// </summary>
        public CreateThumbnailItem createItem = null;
        /// <summary>
        /// サムネイルを表示する個数（足りない場合は作る、必要以上にある場合には解放する）
        /// </summary>
        private List<RetrieveItemArgs> retrieveItemList = new List<RetrieveItemArgs>();

        /// <summary>
        /// サムネイルコントロールの仮想ロールドリスト
        /// </summary>
        private RingList<IThumbnailItem> thmCtrlList;
        /// <summary>
        /// サムネイルコントロールの生成終了判定
        /// </summary>
        private bool initCtrlList;
        /// <summary>
        /// true のとき横並び、false のとき縦並び
        /// </summary>
        private bool horizontally = false;
        /// <summary>
        /// 表示できる最初のサムネイルコントロール位置
        /// </summary>
        private int firstItemIndex = 0;
        /// <summary>
        /// 表示できる最後のサムネイルコントロール位置
        /// </summary>
        private int endItemIndex = 0;
        /// <summary>
        /// 配置する行の最大数
        /// </summary>
        private int rowCountMaximum = 0;
        /// <summary>
        /// 複数選択を行うかの設定
        /// </summary>
        private bool multiSelect = true;

        /// <summary>
        /// 情報取得のイベントハンドラの呼び出し
        /// </summary>
        public delegate bool RetrieveItemEventHandler(object sender, RetrieveItemArgs e);
        /// <summary>
        /// 情報取得のイベントハンドラ
        /// </summary>
        public event RetrieveItemEventHandler RetrieveItem;

        /// <summary>
        /// クリック位置のアイテムのイベントハンドラ
        /// </summary>
        public event ThumbnailItemUpdateEventHandler ItemUpdate;

        /// <summary>
        /// 進める回数
        /// </summary>
        private int advanceCount;
        /// <summary>
        /// 並ぶ数
        /// </summary>
        private int rowCount;
        /// <summary>
        /// 対象行数
        /// </summary>
        private int focusItemIndex = 0;
        /// <summary>
        /// When true, ResizeScrollBar sets the row count to 1 after every other limit, so each row
        /// or column holds a single item.
        /// </summary>
        private bool isValidForceOneColumn = false;
        /// <summary>
        /// サムネイル進める領域の大きさ
        /// </summary>
        private int thumbnailAdvanceLength;
        /// <summary>
        /// サムネイル並ぶ領域の大きさ
        /// </summary>
        private int thumbnailRowLength;

        /// <summary>
        /// Whichever of the two bars matches the orientation, picked by ResizeScrollBar; its Value
        /// is the pixel offset of the view along the advance direction.
        /// </summary>
        private System.Windows.Forms.ScrollBar activeScrollBar;
        /// <summary>
        /// Client extent across which items are placed side by side: Width for vertical layout,
        /// Height for horizontal.
        /// </summary>
        private int rowLength;
        /// <summary>
        /// Client extent along the scroll direction, compared with item positions to find where the
        /// visible range ends.
        /// </summary>
        private int advanceLength;
        /// <summary>
        /// Size value passed to every item's SetImageSize together with the control's size; items
        /// report their resulting cell size through Size.
        /// </summary>
        private int thumbnailImageSize = 160;
        /// <summary>
        /// 複数選択での範囲選択の開始設定
        /// </summary>
        private int selectThresholdItemIndex = -1;
        //***********************************************************
        //  プロパティ
        //-----------------------------------------------------------
        /// <summary>
        /// 横並びの設定
        /// </summary>
        [Category("その他")]
        [Browsable(true)]
        [Description("アイテムを横並びに表示します。")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool Horizontally
        {
            get { return horizontally; }
            set
            {
                horizontally = value;
                // The row and advance lengths swap with the orientation.
                ResetCtrlList();
                // ResetCtrlList returns early before the pool exists, so this call still re-docks
                // the bars for the new orientation.
                ResizeScrollBar();
            }
        }

        /// <summary>
        /// アイテム個数
        /// </summary>
        [Category("その他")]
        [Browsable(true)]
        [Description("アイテムの仮想リストの個数を設定します。")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int ItemCount
        {
            // Returns the virtual item count, not the number of pooled item controls.
            get { return thmCtrlList.Count; }
            set
            {
                // Builds the item pool on first use if the host set createItem before the handle
                // exists, so the count can be applied right away.
                if (createItem != null && !thmCtrlList.IsCreate)
                {
                    Initialize();
                }
                // Setting the count clears every slot's recorded index, so the visible items are
                // queued for retrieval again by RenewRetrieveItem.
                thmCtrlList.Count = value;
                // The scroll range depends on the count, so it is recomputed before the visible
                // items are laid out.
                ResizeScrollBar();
                RenewRetrieveItem();
            }
        }
        /// <summary>
        /// サムネイルの大きさ
        /// </summary>
        [Category("その他")]
        [Browsable(true)]
        [SettingsBindable(true)]
        [Description("サムネイルの大きさを指定します。")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int ThumbnailImageSize
        {
            get { return thumbnailImageSize; }
            set
            {
                // The notification below is raised even when the value is the same; only an actual
                // change rebuilds the layout.
                bool changed = thumbnailImageSize != value;
                thumbnailImageSize = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ThumbnailImageSize"));
                }
                if (changed && createItem != null)
                {
                    // The first visible index is kept so that, after the cell sizes change, Seek
                    // can bring the same item back to the start of the view.
                    int index = firstItemIndex;
                    // Recomputes every slot's size and the cell lengths, which also resizes the
                    // scroll range.
                    ResetCtrlList();
                    RenewRetrieveItem();
                    Seek(index);
                }
            }
        }

        /// <summary>
        /// 行数を１に固定するかの設定
        /// </summary>
        public bool IsValidForceOneColumn
        {
            get { return isValidForceOneColumn; }
            // Read by ResizeScrollBar, so a change takes effect the next time that method runs.
            set { isValidForceOneColumn = value; }
        }
        [Category("その他")]
        [Browsable(true)]
        [SettingsBindable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("並び方向に並べるアイテム数に制限を設ける時に最大数を指定します。")]
        public int RowCountMaximum
        {
            get { return rowCountMaximum; }
            // 0 means no limit. Like IsValidForceOneColumn, it is applied the next time
            // ResizeScrollBar computes the row count.
            set { rowCountMaximum = value; }
        }

        /// <summary>
        /// 複数選択の設定
        /// </summary>
        [Category("その他")]
        [Browsable(true)]
        [SettingsBindable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("複数選択モード。")]
        public bool MultiSelect
        {
            get { return multiSelect; }
            // When false, SelectKeyControl clears the old selection even with Control held and
            // skips Shift ranges.
            set { multiSelect = value; }
        }

        /// <summary>
        /// フォーカスのあるアイテムの位置
        /// </summary>
        public int FocusItemIndex
        {
            set
            {
                // Values outside 0..ItemCount-1 are ignored, leaving the focus unchanged.
                if ((value >= 0) && (value < thmCtrlList.Count))
                {
                    // The old focus index may be past the end after the count shrank, so its flag
                    // is cleared only while it is still in range.
                    if (focusItemIndex < thmCtrlList.Count)
                    {
                        thmCtrlList[focusItemIndex].ItemFocused = false;
                    }
                    focusItemIndex = value;
                    // Items are pooled, so this sets the flag on the slot that currently stands
                    // for the index.
                    thmCtrlList[value].ItemFocused = true;
                }
            }
            get { return focusItemIndex; }
        }
        /// <summary>
        /// サムネイルの一番後ろの一にシークしながら選択する
        /// </summary>
        public void FocusLastThumbnail()
        {
            // Index of the last item; -1 when the list is empty, which returns without change.
            int index = thmCtrlList.Count - 1;
            if (index < 0)
            {
                return;
            }
            // Iterates over virtual indices, so with more items than slots each slot is cleared
            // more than once.
            for (int i = 0; i < thmCtrlList.Count; i++)
            {
                thmCtrlList[i].Selected = false;
            }

            // Assigned directly rather than through FocusItemIndex; RenewRetrieveItem, called from
            // Seek, then sets ItemFocused on each visible slot by comparing with this value.
            focusItemIndex = index;
            Seek(index);
        }

        /// <summary>
        /// Brings the item into view and runs it through the same selection path a click uses, so
        /// ItemUpdate receives a Select for it.
        /// </summary>
        public void FocusThumbnailAtIndex(int index)
        {
            if (index < 0 || index >= thmCtrlList.Count)
                return;
            // The item is matched by its slot among the items on screen, so it is brought on
            // screen first.
            if (index < firstItemIndex || index >= endItemIndex)
                Seek(index);

            ThumbnailItemUpdateArgs args;
            // The index 0 here is replaced with the matched index inside ThumbnailItemUpdateEvent
            // before ItemUpdate sees it.
            args = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, thmCtrlList[index]);
            ThumbnailItemUpdateEvent(thmCtrlList[index], args);

        }
        /// <summary>
        /// 注目アイテムに設定しているものを空にします。
        /// </summary>
        public void SelectClearAllThumbnail()
        {
            // Focus and the Shift anchor both go back to item 0.
            int index = 0;
            if (thmCtrlList.Count > 0)
            {
                focusItemIndex = index;
                selectThresholdItemIndex = index;
                // Only the visible range is deselected here; when item 0's slot is matched,
                // SelectKeyControl, reached through ThumbnailItemUpdateEvent, clears the rest
                // unless Control is held.
                for (int i = firstItemIndex; i < endItemIndex; i++)
                {
                    Control controlFilePath = (Control)thmCtrlList[i];
                    thmCtrlList[i].Selected = false;
                }
                // Item 0 is passed as the sender, so ThumbnailItemUpdateEvent matches the first
                // index from firstItemIndex on that uses slot 0, focuses and selects it, and
                // forwards SelectClear to ItemUpdate.
                ThumbnailItemUpdateEvent(thmCtrlList[index], new ThumbnailItemUpdateArgs(index, ThumbnailItemUpdateArgs.UpdateType.SelectClear, thmCtrlList[index]));
            }
        }

        //***********************************************************
        //  メソッド
        //-----------------------------------------------------------


        /// <summary>
        /// スレット間に渡る仮想リスト
        /// </summary>
        private class RingList<T>
        {
            /// <summary>
            /// Virtual number of items, independent of how many slots exist; indexer and IsIndex
            /// range checks use it.
            /// </summary>
            private int count;
            /// <summary>
            /// For each slot, the virtual index last stored through the indexer's setter, or -1
            /// after Add or Clear.
            /// </summary>
            private List<int> indexs;
            /// <summary>
            /// Pooled values; virtual index i lives in slot i % items.Count, so with 300 slots
            /// index 305 shares slot 5 with index 5.
            /// </summary>
            private List<T> items;

            /// <summary>
            /// リスト作成
            /// </summary>
            public RingList()
            {
                this.count = 0;
                indexs = new List<int>(32);
                items = new List<T>(32);
                for (int i = 0; i < indexs.Count; i++)
                {
                    indexs[i] = -1;
                }
            }

            /// <summary>
            /// リスト作成
            /// </summary>
            public RingList(int capacity)
            {
                this.count = 0;
                indexs = new List<int>(capacity);
                items = new List<T>(capacity);
                for (int i = 0; i < indexs.Count; i++)
                {
                    indexs[i] = -1;
                }
            }

            /// <summary>
            /// True when the slot serving index was last assigned exactly this index, rather than
            /// another index that maps to the same slot. Throws outside 0..count-1.
            /// </summary>
            public bool IsIndex(int index)
            {
                if (index < 0 || index >= count)
                {
                    throw new ArgumentOutOfRangeException("index", "ArgRange_Array");
                }
                return indexs[index % indexs.Count] == index;
            }
            /// <summary>
            /// Reads a slot directly by slot number, bounded by the capacity rather than by the
            /// virtual count; used to reach every pooled item.
            /// </summary>
            public T GetItem(int index)
            {
                if (index < 0 || index >= Capacity)
                    throw new ArgumentOutOfRangeException("index", "ArgRange_Array");
                return items[index];
            }

            /// <summary>
            /// 添え字アクセス
            /// </summary>
            public T this[int index]
            {
                get
                {
                    // Index 0 skips the range check, so slot 0 can be read while the virtual count
                    // is 0, as ResetCtrlList does to measure the cell size.
                    if (index == 0)
                    {
                        return items[0];
                    }
                    if (index < 0 || index >= count)
                    {
                        throw new ArgumentOutOfRangeException("index", "ArgRange_Array");
                    }

                    // Maps a virtual index to its slot; items.Count is the number of slots added
                    // so far.
                    int nIndex = index % items.Count;
                    return items[nIndex];
                }
                set
                {
                    // 不正な位置
                    if (index < 0 || index >= count)
                    {
                        throw new ArgumentOutOfRangeException("index", "ArgRange_Array");
                    }

                    int nIndex = ((index == 0) ? 0 : index % items.Count);
                    // Records which virtual index the slot now serves, which IsIndex later
                    // compares against.
                    indexs[nIndex] = index;
                    items[nIndex] = value;
                }
            }

            /// <summary>
            /// アイテム数
            /// </summary>
            public int Count
            {
                set
                {
                    // Changing the count forgets every slot's assigned index before the new count
                    // is stored.
                    Clear();
                    this.count = value;
                }
                get { return count; }
            }

            /// <summary>
            /// 生成クラス数
            /// </summary>
            public int Capacity
            {
                // Slot capacity given to the constructor; Initialize creates exactly this many
                // items.
                get { return items.Capacity; }
            }

            /// <summary>
            /// 全ての生成が終了したか？
            /// </summary>
            public bool IsCreate
            {
                // True once Add has filled the list to its capacity, which Initialize does; the
                // layout code returns early until then.
                get { return items.Count == items.Capacity; }
            }

            /// <summary>
            /// 値を追加する
            /// </summary>
            public int Add(T value)
            {
                // New slots start unassigned.
                indexs.Add(-1);
                items.Add(value);

                // Returns the slot index just filled. The virtual count is not changed: slots
                // are not items.
                return items.Count - 1;
            }

            /// <summary>
            /// クリア
            /// </summary>
            public void Clear()
            {
                this.count = 0;
                for (int i = 0; i < indexs.Count; i++)
                {
                    indexs[i] = -1;
                }
            }

        }

        /// <summary>
        /// 情報取得イベントハンドラ引数
        /// </summary>
        public class RetrieveItemArgs
        {
            /// <summary>
            /// Virtual index of the item to fill.
            /// </summary>
            public int index;
            /// <summary>
            /// Pooled slot that currently stands for index; the handler fills its image and other
            /// content.
            /// </summary>
            public IThumbnailItem itemControl;
            /// <summary>
            /// Tooltip text the handler may set; Retrieve applies it only when the handler returns
            /// true.
            /// </summary>
            public string toolTip;
        }

        /// <summary>
        /// 部品終了処理
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Application.Idle is a static event, so the handler is detached here to stop Retrieve
            // from running for this control after disposal; this runs whether or not disposing is
            // true.
            Application.Idle -= new EventHandler(Retrieve);
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード 
        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Location = new System.Drawing.Point(499, 87);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 80);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.TabStop = true;
            this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Location = new System.Drawing.Point(213, 247);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(80, 17);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.TabStop = true;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.Retrieve);
            // 
            // ThumbnailView
            // 
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Size = new System.Drawing.Size(516, 264);

            this.Resize += new System.EventHandler(this.ThumbnailView_Resize);
            this.MouseUp += new MouseEventHandler(this.ThumbnailView_MouseUp);
            this.SizeChanged += new System.EventHandler(this.ThumbnailView_Resize);

            this.ResumeLayout(false);
        }
        #endregion

        //***********************************************************
        //  initialize プロパティ
        //-----------------------------------------------------------
        public ThumbnailView()
        {
            // Size of the item pool: at most this many item controls are created, whatever
            // ItemCount is.
            int MAXIMUM_CONTROL = 300;
            thmCtrlList = new RingList<IThumbnailItem>(MAXIMUM_CONTROL);

            // The scroll bars must exist before ResizeScrollBar below, which otherwise returns
            // without doing anything.
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            // With no items yet this only places and hides the bars and picks the active one, so
            // activeScrollBar is set from construction on.
            ResizeScrollBar();
            // Pending host retrievals are handled whenever the message loop goes idle, in addition
            // to timer1 ticks, until Dispose takes the handler off again.
            Application.Idle += new EventHandler(Retrieve);
            // Wheel input is handled by mouseWheel, which scrolls the active bar.
            this.MouseWheel += new MouseEventHandler(this.mouseWheel);
        }

        /// <summary>
        /// ハンドルの生成
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // A count set while createItem is missing means the pool can't be built, which is
            // reported here.
            if (createItem == null && thmCtrlList.Count != 0)
            {
                MessageBox.Show("ASSART!! ThumbnailViewはLoadの前にdelegateのcreateItemを設定してください");
            }
            if (createItem != null)
            {
                // The pool is built here unless the ItemCount setter already built it.
                Initialize();
            }
        }

        /// <summary>
        /// リストのデータを生成する。
        /// アイテムをデリゲートで生成する。
        /// 生成は１度だけ行う。
        /// </summary>
        private void Initialize()
        {
            // initCtrlList keeps the pool from being created twice when both ItemCount and
            // OnHandleCreated reach here.
            if (!initCtrlList)
            {
                // Creates one item per slot through the host's delegate.
                for (int i = 0; i < thmCtrlList.Capacity; i++)
                {
                    IThumbnailItem control = createItem();
                    Control controlFilePath = (Control)control;
                    // Items stay hidden and out of the tab order; they appear only through
                    // OnPaint, which paints them into the off-screen bitmap.
                    controlFilePath.Visible = false;
                    controlFilePath.TabStop = false;
                    Controls.Add(controlFilePath);
                    thmCtrlList.Add(control);
                    control.SetImageSize(this.Size, thumbnailImageSize);
                }
                // Measures the cell size from the first slot now that the pool is full.
                ResetCtrlList();
                initCtrlList = true;
            }
        }

        /// <summary>
        /// オフスクリーン描画
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = null;
            try
            {
                // All drawing goes to offScreen, which is then copied to the screen in one step.
                g = Graphics.FromImage(offScreen);
                // While retrieval requests are pending the items are not redrawn, so slots that
                // now stand for other indices aren't shown with their earlier content; the last
                // finished frame is copied instead.
                if (retrieveItemList == null || retrieveItemList.Count == 0)
                {
                    using (SolidBrush back = new SolidBrush(BackColor))
                    {
                        g.FillRectangle(back, ClientRectangle);
                    }

                    // 全ての表示されているアイテムを描画
                    for (int i = firstItemIndex; i < endItemIndex; i++)
                    {
                        // Only the range laid out by RenewRetrieveItem is drawn, each item at the
                        // Location it was given there.
                        Control control = (Control)thmCtrlList[i];

                        // アイテムをビットマップに保存
                        Bitmap bmp = new Bitmap(control.Size.Width, control.Size.Height);
                        Graphics gItem = Graphics.FromImage(bmp);
                        PaintEventArgs arg = new PaintEventArgs(gItem, control.ClientRectangle);
                        // InvokePaint runs the hidden child's own painting onto this bitmap, which
                        // is how the invisible items become visible.
                        InvokePaint(control, arg);

                        // サムネイルアイテムの描画
                        g.DrawImage(bmp, new Point(control.Location.X, control.Location.Y));

                        // リソースの解放
                        bmp.Dispose();
                        gItem.Dispose();
                    }
                }

                // オフスクリーンをコントロールに描画
                e.Graphics.DrawImage(offScreen, 1, 1);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (g != null) g.Dispose();
            }
        }

        /// <summary>
        /// コントロールに表示される位置を再計算する。
        /// </summary>
        private void ResetCtrlList()
        {
            // Needs the full pool; until Initialize has run there is no item to measure.
            if (!thmCtrlList.IsCreate)
            {
                return;
            }
            for (int i = 0; i < thmCtrlList.Capacity; i++)
            {
                // Every slot is resized, not only the visible ones, so slots keep one size when
                // reused for other indices.
                thmCtrlList.GetItem(i).SetImageSize(Size, thumbnailImageSize);
            }
            // Cell lengths are taken from slot 0 alone, so all items must share its size. In
            // horizontal mode rows run vertically, so the row length is the height and the advance
            // length the width.
            if (horizontally)
            {
                thumbnailRowLength = thmCtrlList[0].Size.Height;
                thumbnailAdvanceLength = thmCtrlList[0].Size.Width;
            }
            else
            {
                thumbnailRowLength = thmCtrlList[0].Size.Width;
                thumbnailAdvanceLength = thmCtrlList[0].Size.Height;
            }
            // Row count and scroll range depend on these lengths.
            ResizeScrollBar();
        }

        /// <summary>
        /// マウスがダウンしたとき
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // Stays true when the press misses every visible item.
                bool bInvalid = true; // リストのどれも選択されていなかったとき

                // クリックされたアイテムの起動
                activeScrollBar.Focus();
                // Hit-tests only the visible range; the items are hidden controls, so the view
                // receives the mouse press itself.
                for (int i = firstItemIndex; i < endItemIndex; i++)
                {
                    Control control = (Control)thmCtrlList[i];
                    if (control.Bounds.Contains(e.Location))
                    {
                        bInvalid = false;
                        // The item gets the press in its own coordinates, offset by its Location.
                        thmCtrlList[i].OnClicked(new MouseEventArgs(e.Button, e.Clicks, e.X - control.Location.X, e.Y - control.Location.Y, e.Delta));
                        // Focus moves to the view itself, which the Focused override also reports
                        // when a child has it.
                        Focus();
                        if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
                        { // マウスの右ボタンが押された時
                            // A right press on an unselected item without Control first selects it
                            // alone, so the RightButtonClick reported next refers to a selection
                            // containing the clicked item.
                            if (!thmCtrlList[i].Selected && (ModifierKeys & Keys.Control) == 0)
                            {
                                ThumbnailItemUpdateEvent(control, new ThumbnailItemUpdateArgs(i, ThumbnailItemUpdateArgs.UpdateType.Select, control));
                            }

                            if (ItemUpdate != null)
                            {
                                ItemUpdate(this, new ThumbnailItemUpdateArgs(i, ThumbnailItemUpdateArgs.UpdateType.RightButtonClick, control));
                            }
                        }
                        else if (e.Clicks == 2)
                        { // ダブルクリックされた時
                            if (ItemUpdate != null)
                            {
                                ItemUpdate(this, new ThumbnailItemUpdateArgs(i, ThumbnailItemUpdateArgs.UpdateType.DoubleClick, control));
                            }
                            // A double click returns before the break and the Refresh below, only
                            // reporting DoubleClick without changing the selection.
                            return;
                        }
                        else
                        {
                            ThumbnailItemUpdateArgs.UpdateType upd = (ModifierKeys & Keys.Control) == Keys.Control && ((IThumbnailItem)control).Selected
                                ? ThumbnailItemUpdateArgs.UpdateType.NonSelect
                                : ThumbnailItemUpdateArgs.UpdateType.Select;
                            // With Control held the press is reported as SpaceKey, and
                            // ThumbnailItemUpdateEvent toggles the item's selection.
                            if ((ModifierKeys & Keys.Control) == Keys.Control)
                            {
                                ThumbnailItemUpdateEvent(control, new ThumbnailItemUpdateArgs(i, ThumbnailItemUpdateArgs.UpdateType.SpaceKey, control));
                            }
                            else
                            {
                                ThumbnailItemUpdateEvent(control, new ThumbnailItemUpdateArgs(i, upd, control));
                            }
                        }
                        break;
                    }
                }

                // A press on empty space clears the visible selection but keeps the focused item
                // selected.
                if (bInvalid)
                {
                    for (int i = firstItemIndex; i < endItemIndex; i++)
                    {
                        Control control = (Control)thmCtrlList[i];
                        thmCtrlList[i].Selected = false;
                    }
                    // 無効領域であってもフォーカスを保持
                    thmCtrlList[focusItemIndex].Selected = true;
                    // ItemUpdateイベントを通知する
                    ThumbnailItemUpdateEvent(thmCtrlList[focusItemIndex], new ThumbnailItemUpdateArgs(focusItemIndex, ThumbnailItemUpdateArgs.UpdateType.SelectClear, thmCtrlList[focusItemIndex]));

                }

                // Repaints at once so the new selection shows; any exception thrown in this
                // method, including from ItemUpdate handlers, is dropped by the catch below.
                Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// スクロールバーのサイズの設定をする
        /// </summary>
        private void ResizeScrollBar()
        {
            // Returns early while the scroll bars or the pool list don't exist yet.
            if (vScrollBar1 == null || hScrollBar1 == null || thmCtrlList == null)
            {
                return;
            }
            int controlSizePoint;
            // The bar for the current orientation is docked along its edge and made active; the
            // other is disabled.
            if (horizontally)
            {
                controlSizePoint = Height - hScrollBar1.Height;
                hScrollBar1.Location = new Point(0, controlSizePoint);
                hScrollBar1.Size = new Size(Width, hScrollBar1.Height);
                rowLength = Height;
                advanceLength = Width;
                activeScrollBar = hScrollBar1;
                vScrollBar1.Enabled = false;
            }
            else
            {
                controlSizePoint = Width - vScrollBar1.Width;
                vScrollBar1.Location = new Point(controlSizePoint, 0);
                vScrollBar1.Size = new Size(vScrollBar1.Width, Height);
                rowLength = Width;
                advanceLength = Height;
                activeScrollBar = vScrollBar1;
                hScrollBar1.Enabled = false;
            }
            activeScrollBar.Enabled = true;
            // Both bars start hidden each time; the active one is shown again only when the items
            // overflow the view.
            vScrollBar1.Hide();
            hScrollBar1.Hide();

            // With no items the bar stays hidden.
            if (thmCtrlList.Count != 0)
            {
                // Number of items across one row or column. For example, a 500-pixel row length
                // with 160-pixel items gives 3. It is never below 1, then capped by RowCountMaximum
                // (0 means no cap), then forced to 1 by IsValidForceOneColumn.
                rowCount = rowLength / thumbnailRowLength;
                if (rowCount == 0)
                {
                    rowCount = 1;
                }
                if (rowCountMaximum != 0 && rowCount > rowCountMaximum)
                {
                    rowCount = rowCountMaximum;
                }
                if (IsValidForceOneColumn)
                {
                    rowCount = 1;
                }
                // Number of rows or columns needed, rounded up: 10 items at 3 per row give 3, and
                // the remainder adds a fourth.
                int advanceCount = thmCtrlList.Count / rowCount;
                if (advanceCount == 0 || thmCtrlList.Count % rowCount != 0)
                {
                    advanceCount++;
                }
                // Pixels of content beyond the view: with 4 rows of 160 pixels and a 500-pixel
                // view, 640 - 500 = 140.
                int scrollBarLength = advanceCount * thumbnailAdvanceLength - advanceLength;

                if (scrollBarLength > 0)
                {
                    // Whole cells fitting in one page, at least 1; 500 / 160 gives 3, so a page is
                    // 480 pixels and a step 160.
                    int advanceViewCount = advanceLength / thumbnailAdvanceLength;
                    if (advanceViewCount == 0)
                    {
                        advanceViewCount++;
                    }
                    activeScrollBar.LargeChange = thumbnailAdvanceLength * advanceViewCount;
                    activeScrollBar.SmallChange = thumbnailAdvanceLength;
                    // Maximum is the overflow plus one page, 140 + 480 = 620 in the example, so
                    // Maximum - LargeChange is the overflow, the limit Seek and ScrollThumbnail
                    // clamp to.
                    activeScrollBar.Maximum = scrollBarLength + activeScrollBar.LargeChange;
                    // If the page still isn't smaller than Maximum, page and step fall back to
                    // half and a quarter of the overflow.
                    if (activeScrollBar.LargeChange >= activeScrollBar.Maximum)
                    {
                        activeScrollBar.LargeChange = scrollBarLength / 2;
                        activeScrollBar.SmallChange = activeScrollBar.LargeChange / 2;
                    }
                    activeScrollBar.Show();
                }
            }
        }

        /// <summary>
        /// リサイズされた時
        /// </summary>
        private void ThumbnailView_Resize(object sender, EventArgs e)
        {
            // The off-screen bitmap tracks the client size; with a zero width or height no new one
            // is made.
            if (offScreen != null)
            {
                offScreen.Dispose();
            }
            if (ClientSize.Width != 0 && ClientSize.Height != 0)
            {
                offScreen = new Bitmap(
                ClientSize.Width,
                ClientSize.Height);
            }
            // The flag and the timer make Retrieve re-seek and lay out for the new size on its
            // next run.
            resized = true;
            timer1.Enabled = true;

            ResizeScrollBar();

            // Walks virtual indices, reaching each slot they map to, and passes the new control
            // size to its item.
            for (int i = 0; i < thmCtrlList.Count; i++)
            {
                Control control = (Control)thmCtrlList[i];
                thmCtrlList[i].SetImageSize(Size, thumbnailImageSize);
            }
            Invalidate();
        }
        /// <summary>
        /// スクロールされた時
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // Both scroll bars send their Scroll events here; the visible range is recomputed from
            // the bar's new Value.
            RenewRetrieveItem();
        }
        /// <summary>
        /// コントロールが描画されたとき
        /// サムネイル情報の生成を行う
        /// </summary>
        private void Retrieve(object sender, EventArgs e)
        {
            bool isTooltip;
            // Runs on every Application.Idle: with nothing queued and no resize there is nothing to
            // fill or repaint, and an unconditional Refresh here would repaint without end.
            if (RetrieveItem == null || (retrieveItemList == null && !resized))
            {
                return;
            }
            // After a resize the view is re-seeked to its first item, which clamps the scroll
            // value to the new range and lays the items out again.
            if (resized && createItem != null)
            {
                Seek(firstItemIndex);
                RenewRetrieveItem();
            }
            resized = false;
            // サムネイルアイテム生成が終わるまではタイマーで間引く
            timer1.Enabled = false;

            // 情報取得のイベントハンドラを処理
            if (retrieveItemList != null)
            {
                // Each queued request first drops the slot's previous image, so the slot holds no
                // earlier image when the handler runs.
                for (int i = 0; i < retrieveItemList.Count; i++)
                {
                    IThumbnailItem control = retrieveItemList[i].itemControl;
                    if (control.Image != null)
                    {
                        control.Image.Dispose(); control.Image = null;
                    }
                    // The handler fills the slot for retrieveItemList[i].index; its return value
                    // says whether the tooltip text it set should be attached.
                    isTooltip = RetrieveItem(this, retrieveItemList[i]);
                    if (isTooltip)
                    {
                        toolTip1.SetToolTip(control.ToolTipArea, retrieveItemList[i].toolTip);
                        toolTip1.Active = true;
                    }
                }
            }
            // null marks the queue as empty, which lets OnPaint draw the items again and lets
            // later idle passes return early.
            retrieveItemList = null;
            // Repaints now that the items have their content.
            Refresh();
        }

        /// <summary>
        /// インデックスのサムネイルの再生成とイベントハンドラの呼び出し
        /// </summary>
        public void RefreshItem(int index)
        {
            // Only indices currently laid out are queued; others are ignored.
            if (index >= firstItemIndex && index < endItemIndex)
            {
                refreshItem(index);
            }
        }
        private void refreshItem(int index)
        {
            // The queue is created on demand because Retrieve leaves it null once drained.
            if (retrieveItemList == null)
            {
                retrieveItemList = new List<RetrieveItemArgs>();
            }
            IThumbnailItem ti = (thmCtrlList[index]);
            RetrieveItemArgs retrieveArgs = new RetrieveItemArgs();
            retrieveArgs.index = index;
            retrieveArgs.itemControl = thmCtrlList[index];
            retrieveItemList.Add(retrieveArgs);
            // The timer makes Retrieve run on its next tick as well as on the next idle pass.
            timer1.Enabled = true;
            ti.SetImageSize(Size, thumbnailImageSize);
        }

        /// <summary>
        /// 表示領域内のサムネールを更新する
        /// </summary>
        public void RenewRetrieveItem()
        {
            // With no items the visible range is emptied, so the loops over
            // firstItemIndex..endItemIndex do nothing.
            if (thmCtrlList.Count == 0)
            {
                endItemIndex = 0;
                return;
            }
            if (createItem == null)
            {
                MessageBox.Show("ASSART!! ThumbnailViewにサムネイル生成delegateのcreateItemがセットされていません");
                return;
            }
            // A hidden bar means everything fits, so the offset is 0 whatever Value holds.
            int scrollBarIndex = activeScrollBar.Visible ? activeScrollBar.Value : 0;
            // Starts a fresh queue; requests still pending from an earlier layout are dropped in
            // favour of the current visible range.
            retrieveItemList = new List<RetrieveItemArgs>();
            
            int i = 0;
            firstItemIndex = -1;
            // Keeps the focus inside the list after the count shrank.
            if (focusItemIndex >= thmCtrlList.Count) { focusItemIndex = thmCtrlList.Count - 1; }

            for (i = 0; i < thmCtrlList.Count; i++)
            {
                // Position of item i along the scroll direction, relative to the view: with 3 per
                // row, 160-pixel cells and a scroll value of 200, item 4 is in row 1 at 160 - 200
                // = -40, partly visible, while item 0 at -200 is skipped.
                int advanceLengthPoint = i / rowCount * thumbnailAdvanceLength - scrollBarIndex;
                // Position across the row: item 4 is column 4 % 3 = 1, at 160.
                int rowLengthPoint = i % rowCount * thumbnailRowLength;

                // Items are in index order, so the first one starting past the view's far edge
                // ends the scan.
                if (advanceLengthPoint > advanceLength)
                {
                    break;
                }
                if (advanceLengthPoint + thumbnailAdvanceLength <= 0 ||
                    rowLengthPoint + thumbnailRowLength < 0)
                {
                    // 表示領域外
                }
                else
                {
                    // The first item that reaches into the view becomes firstItemIndex.
                    if (firstItemIndex == -1)
                    {
                        firstItemIndex = i;
                    }
                    if (i >= thmCtrlList.Count)
                    {
                        break;
                    }

                    IThumbnailItem control = (thmCtrlList[i]);
                    // Focus flags are refreshed for each visible slot, since a slot may have been
                    // showing another index.
                    control.ItemFocused = (i == focusItemIndex);
                    // Slots whose recorded index differs from i are queued for RetrieveItem.
                    if (!thmCtrlList.IsIndex(i))
                    {
                        refreshItem(i);
                    }
                    // Horizontal layout advances along X and fills rows along Y; vertical layout
                    // the reverse.
                    Point location = horizontally
                        ? new Point(advanceLengthPoint, rowLengthPoint)
                        : new Point(rowLengthPoint, advanceLengthPoint);
                    control.Location = location;
                    control.SetImageSize(this.Size, thumbnailImageSize);
                }
            }
            // If nothing was visible the range starts at 0.
            if (firstItemIndex == -1)
            {
                firstItemIndex = 0;
            }
            // endItemIndex is exclusive: the index where the scan stopped, or ItemCount when every
            // remaining item was placed.
            endItemIndex = i;
            advanceCount = i - firstItemIndex / rowCount;


            // サムネイルアイテムの生成とイベントハンドラ生成は 0.1秒毎に行う
            timer1.Enabled = true;

            // Refresh repaints at once, but OnPaint skips item drawing while the new queue is
            // non-empty.
            Refresh();
        }

        /// <summary>
        /// サムネールの先頭位置
        /// </summary>
        public void Seek(int index)
        {
            // Before the first layout rowCount is 0 and only the relayout below runs.
            if (rowCount != 0)
            {
                Console.WriteLine("Thumbnail View Seek {0}", index);
                // Scrolls so the row holding index starts the view: index 7 with 3 per row is row
                // 2, value 320 with 160-pixel cells.
                int advance = index / rowCount;
                int activeScrollBarValue = thumbnailAdvanceLength * advance;
                // The value is clamped to 0..Maximum - LargeChange, so seeking near the end stops
                // with the last row at the far edge.
                if (activeScrollBarValue > activeScrollBar.Maximum - activeScrollBar.LargeChange)
                {
                    activeScrollBarValue = activeScrollBar.Maximum - activeScrollBar.LargeChange;
                }
                if (activeScrollBarValue < 0)
                {
                    activeScrollBarValue = 0;
                }
                activeScrollBar.Value = activeScrollBarValue;
            }
            // Setting Value from code does not raise Scroll, so the layout is redone here.
            RenewRetrieveItem();
        }

        /// <summary>
        /// キー押下時に選択を変更する
        /// </summary>
        private void SelectKeyControl(int index)
        {
            // ボタンを押下し、かつ既に選択されている場合は、選択状態を変更しない
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right
                && thmCtrlList[index].Selected)
                return;

            try
            {
                // Without multi-select, or without Control, the whole list is deselected and
                // ItemUpdate gets a SelectClear with no item.
                if (!multiSelect || (ModifierKeys & Keys.Control) == 0)
                {
                    // Walks every virtual index, so slots outside the view are cleared too.
                    for (int i = 0; i < thmCtrlList.Count; i++)
                    {
                        thmCtrlList[i].Selected = false;
                    }
                    if (ItemUpdate != null)
                    {
                        ItemUpdate(this, new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.SelectClear, null));
                    }
                }
                // Shift selects every index between the anchor and index inclusive, reporting each
                // as Select: anchor 2 and index 5 select 2, 3, 4 and 5.
                if ((ModifierKeys & Keys.Shift) == Keys.Shift && multiSelect)
                {
                    // Before any anchor is set (-1), the range starts at the first item.
                    for (int i = System.Math.Max(0, System.Math.Min(selectThresholdItemIndex, index)),
                        limit = System.Math.Max(selectThresholdItemIndex, index);
                        i <= limit; i++)
                    {
                        thmCtrlList[i].Selected = true;
                        if (ItemUpdate != null)
                        {
                            ItemUpdate(this, new ThumbnailItemUpdateArgs(i, ThumbnailItemUpdateArgs.UpdateType.Select, null));
                        }
                    }
                }
                else
                {
                    // Without Shift the index becomes the anchor for the next Shift selection.
                    selectThresholdItemIndex = index;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// イベントハンドラの呼び出し
        /// </summary>
        private void ThumbnailItemUpdateEvent(object sender, ThumbnailItemUpdateArgs e)
        {
            // Focus flags are cleared on every slot; only the matched item gets one back.
            for (int i = 0; i < thmCtrlList.Count; i++)
            {
                thmCtrlList[i].ItemFocused = false;
            }
            // The sender is found by reference from firstItemIndex on; since slots repeat every
            // pool-size indices, the first match is the visible index when the item is on screen
            // and fewer than pool-size items are visible.
            for (int i = firstItemIndex; i < thmCtrlList.Count; i++)
            {
                if (thmCtrlList[i] == sender)
                {
                    // Clears or extends the selection according to the modifier keys before the
                    // item's own state is set.
                    SelectKeyControl(i);
                    thmCtrlList[i].ItemFocused = true;
                    // Control toggles the item; otherwise it is selected.
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                    { // コントロールが押されていたら
                        thmCtrlList[i].Selected = !thmCtrlList[i].Selected;
                    }
                    else
                    {
                        thmCtrlList[i].Selected = true;
                    }

                    // クリックされたアイテムの情報をイベントを呼び出してクライアントに返す
                    e.Index = i;
                    // Moves the focus through the property, which clears the old focused slot and
                    // flags the new one.
                    FocusItemIndex = e.Index;
                    e.Item = thmCtrlList[i];
                    if (ItemUpdate != null)
                    {
                        ItemUpdate(this, e);
                    }
                    // With Shift the range selection runs again after the host's handler, from the
                    // same anchor.
                    if (multiSelect && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        SelectKeyControl(i);
                    }
                    break;
                }
            }
            // Invalidates child items too, so the whole view repaints.
            Invalidate(true);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Console.WriteLine("OnGotFocus {0} !!", Focused);
            // A repaint is requested on each focus change.
            Invalidate();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Console.WriteLine("OnLostFocus {0} !!", Focused);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Console.WriteLine("KeyDown Event{0} !!", e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// マウスホイールでのサムネイル移動
        /// </summary>
        private void mouseWheel(object sender, MouseEventArgs e)
        {
            MouseButtons dragButton = e.Button;
            // Wheel input while a mouse button is held is ignored.
            if (dragButton != MouseButtons.None)
            {
                return;
            }
            // The delta is negated so rolling the wheel forward, a positive delta, moves the view
            // back toward the first item; one standard notch of 120 moves 120 pixels.
            ScrollThumbnail(-e.Delta);
            // ScrollThumbnail only sets Value, so the layout is redone here.
            RenewRetrieveItem();
        }
        /// <summary>
        /// マウスホイール/ 上下左右キーでのサムネイル移動
        /// </summary>
        protected void ScrollThumbnail(int delta)
        {
            // Adds a pixel delta and clamps to Minimum..Maximum - LargeChange: with Maximum 620
            // and LargeChange 480, a value of 130 plus 120 stops at 140. Callers must lay out
            // again afterwards.
            int value = activeScrollBar.Value + delta;
            if (value > activeScrollBar.Maximum - activeScrollBar.LargeChange)
            {
                value = activeScrollBar.Maximum - activeScrollBar.LargeChange;
            }
            if (value < activeScrollBar.Minimum)
            {
                value = activeScrollBar.Minimum;
            }
            activeScrollBar.Value = value;
        }

        /// <summary>
        /// キー押下でのアイテム選択
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool selectFocus = false;
            // Only key-down messages are handled; anything else goes to the base class.
            if (msg.Msg == 0x0100)
            { // キー押下イベント
                int upItemCount, downItemCount;
                // Per-key focus steps: in vertical layout Up and Down move a whole row of rowCount
                // items and Left and Right move 1; in horizontal layout it is the other way round.
                if (horizontally)
                {
                    upItemCount = rowCount;
                    downItemCount = 1;
                }
                else
                {
                    upItemCount = 1;
                    downItemCount = rowCount;
                }
                int focus = focusItemIndex;
                ThumbnailItemUpdateArgs.UpdateType ut = ThumbnailItemUpdateArgs.UpdateType.Select;
                Console.WriteLine("KeyDown Event{0} !!", keyData.ToString("X"));
                switch ((keyData & Keys.KeyCode))
                {
                    case Keys.Up: // 上キー
                        // A step that would leave the list keeps the focus where it is, but the
                        // key is still taken.
                        if (focus >= downItemCount)
                        {
                            focus -= downItemCount;
                        }
                        selectFocus = true;
                        break;
                    case Keys.Down: // 下キー
                        if (focus + downItemCount < thmCtrlList.Count)
                        {
                            focus += downItemCount;
                        }
                        selectFocus = true;
                        break;
                    case Keys.Left: // 左キー
                        if (focus >= upItemCount)
                        {
                            focus -= upItemCount;
                        }
                        selectFocus = true;
                        break;
                    case Keys.Right: // 右キー
                        if (focus + upItemCount < thmCtrlList.Count)
                        {
                            focus += upItemCount;
                        }
                        selectFocus = true;
                        break;
                    // Enter, Space, Delete and Control+A don't move the focus; they only change
                    // the update type reported for the focused item.
                    case Keys.Enter: // リターンキー
                        ut = ThumbnailItemUpdateArgs.UpdateType.EnterKey;
                        break;
                    case Keys.Space: // スペースキー
                        ut = ThumbnailItemUpdateArgs.UpdateType.SpaceKey;
                        break;
                    case Keys.Delete: // デリートキー
                        ut = ThumbnailItemUpdateArgs.UpdateType.DeleteKey;
                        break;
                    case Keys.A: // コントロールAキー
                        if ((keyData & Keys.Control) == Keys.Control)
                        {
                            ut = ThumbnailItemUpdateArgs.UpdateType.SelectAll;
                        }
                        break;
                    // Other keys are passed on untouched.
                    default:
                        return base.ProcessCmdKey(ref msg, keyData);
                }
                // Items that fit fully on one page: 3 per row and a 500-pixel view with 160-pixel
                // cells give 3 × 3 = 9.
                int viewRowNum = rowCount * (advanceLength / thumbnailAdvanceLength);
                // If the current focus is off the page, the view first seeks to the start of its
                // row.
                if (focusItemIndex < firstItemIndex || focusItemIndex >= firstItemIndex + viewRowNum)
                {
                    Seek((focusItemIndex / rowCount) * rowCount);
                }
                // Moving above the first visible item, or into the first row while it is only
                // partly shown, scrolls back by a cell plus the partial offset: a value of 200
                // with 160-pixel cells scrolls by -200.
                if (focus < firstItemIndex ||
                    ((activeScrollBar.Value % thumbnailAdvanceLength != 0)
                    && focus < firstItemIndex + rowCount))
                {
                    ScrollThumbnail(-(thumbnailAdvanceLength + activeScrollBar.Value % thumbnailAdvanceLength));
                }
                // Moving past the page scrolls forward by one cell.
                if (focus >= firstItemIndex + viewRowNum)
                {
                    ScrollThumbnail(thumbnailAdvanceLength);
                }
                if (focus >= 0 && focus < thmCtrlList.Count)
                {
                    // Plain moves select the new item, clearing or extending the old selection per
                    // the modifiers; the other update types leave the selection alone.
                    if (ut == ThumbnailItemUpdateArgs.UpdateType.Select)
                    {
                        SelectKeyControl(focus);
                        thmCtrlList[focus].Selected = true;
                    }
                    // Focus moves in every case, and ItemUpdate gets the update type with the
                    // focused item.
                    FocusItemIndex = focus;
                    if (ItemUpdate != null)
                    {
                        ThumbnailItemUpdateArgs args = new ThumbnailItemUpdateArgs(focusItemIndex, ut, null);
                        args.Item = thmCtrlList[focus];
                        ItemUpdate(this, args);
                    }
                    // Shift repeats the range selection after the handler, as
                    // ThumbnailItemUpdateEvent does.
                    if (multiSelect && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        SelectKeyControl(focus);
                    }
                }
                // Scrolling above only changed Value, so the visible range is laid out again.
                RenewRetrieveItem();
            }
            // Arrow keys are consumed; the other handled keys are also passed to the base after
            // being reported.
            if (selectFocus)
            {
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        private void ThumbnailView_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// フォーカスの設定
        /// </summary>
        public override bool Focused
        {
            get
            {
                // Counts as focused when the view or any direct child, such as the active scroll
                // bar that OnMouseDown focuses, has the focus.
                if (base.Focused)
                {
                    return true;
                }
                foreach (Control control in Controls)
                {
                    if (control.Focused)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Raised by the ThumbnailImageSize setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
