/*
 * Shows a scrollable virtual list of itemCount thumbnails, but creates only enough tile controls
 * to cover the view, each built through the createItem factory. CreateThmCtrlList sizes that pool,
 * and ResizeScrollBar sets the scroll range. RenewRetrieveItem maps the item indices visible at
 * the current scroll position onto the tiles in order, records the first one in firstItemIndex and
 * queues a RetrieveItemArgs for each tile. Retrieve, run from Application.Idle and the timer,
 * drains that queue by raising RetrieveItem so the host fills each tile's image and tool tip.
 * Clicks and keys from tiles become item indices as tile position plus firstItemIndex and reach
 * the host through the Item* events, while the tiles hold only the selection and focus of what
 * they show.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

/// <remarks>
/// サムネイルビュー
/// </remarks>
namespace WeldaVia
{
    [DefaultProperty("ItemCount")]
    public class ThumbnailView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Key-down message ids checked in ProcessCmdKey; any other message goes straight to the
        /// base handling.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        /// <summary>
        /// Owns toolTip1 and timer1, so disposing it in Dispose also stops and frees the timer.
        /// </summary>
        private IContainer components;
        private VScrollBar vScrollBar1;
        private HScrollBar hScrollBar1;
        private ToolTip toolTip1;
        /// <summary>
        /// Tick drives Retrieve as well as Application.Idle. RenewRetrieveItem, RefreshItem and a
        /// resize during a drag switch it on, and Retrieve switches it off once a RetrieveItem
        /// handler exists.
        /// </summary>
        private Timer timer1;
        /// <summary>
        /// Set when the view is resized while the left mouse button is down; Retrieve rebuilds the
        /// pool once the button is up and then clears it.
        /// </summary>
        private bool resized;

        /// <summary>
        /// Factory for one tile; CreateThmCtrlList also calls it once for a sample tile to measure
        /// the tile size. While null, ItemCount and ThumbnailImageSize only store their values.
        /// </summary>
        public CreateThumbnailItem createItem = null;
        /// <summary>
        /// Tiles waiting for RetrieveItem to fill them, or null when nothing is pending.
        /// RenewRetrieveItem replaces it whole, RefreshItem appends to it and Retrieve empties it
        /// back to null.
        /// </summary>
        private List<RetrieveItemArgs> retrieveItemList;
        /// <summary>
        /// Pool of reused tiles: after a layout, the tile at position p shows item firstItemIndex +
        /// p, and positions from enableItemCount on are hidden.
        /// </summary>
        private List<IThumbnailItem> thmCtrlList;
        /// <summary>
        /// Pushed onto each tile by SetThumbnailDispInfo; setting ThumbColDispMode redraws nothing
        /// until the next layout or retrieval.
        /// </summary>
        private EnumThumbColDispMode m_thumbColDispMode = EnumThumbColDispMode.kEnumThumbColDispMode_Multi;
        private int thumbnailImageSize = 160;
        /// <summary>
        /// Anchor for Shift selection: each tile click without Shift sets it to the focused item,
        /// and it is -1 until then.
        /// </summary>
        private int selectOriginIndex = -1;

        /// <summary>
        /// The Idle handler comes off whether or not disposing is true, before the base class
        /// disposes the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            Application.Idle -= new EventHandler(Retrieve);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both scroll bars report to hScrollBar1_Scroll, and Resize and SizeChanged share
        /// ThumbnailView_Resize. The bar positions set here last only until ResizeScrollBar moves
        /// the bars to the edge.
        /// </summary>
        private void InitializeComponent(){
            this.components = new global::System.ComponentModel.Container();
            this.vScrollBar1 = new global::System.Windows.Forms.VScrollBar();
            this.hScrollBar1 = new global::System.Windows.Forms.HScrollBar();
            this.toolTip1 = new global::System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new global::System.Windows.Forms.Timer(this.components);
            //
            // vScrollBar1
            //
            this.vScrollBar1.Location = new global::System.Drawing.Point(499, 87);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new global::System.Drawing.Size(17, 80);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
            //
            // hScrollBar1
            //
            this.hScrollBar1.Location = new global::System.Drawing.Point(213, 247);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new global::System.Drawing.Size(80, 17);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
            //
            //	timer1
            this.timer1.Tick += Retrieve;
            //
            // ThumbnailView
            //
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Name = "ThumbnailView";
            this.Size = new global::System.Drawing.Size(516, 264);
            this.Load += new EventHandler(ThumbnailView_Load);
            this.Scroll += new ScrollEventHandler(ThumbnailView_Scroll);
            this.Resize += new EventHandler(ThumbnailView_Resize);
            this.SizeChanged += new EventHandler(ThumbnailView_Resize);
        }

        public EnumThumbColDispMode ThumbColDispMode {
            set{ this.m_thumbColDispMode = value; }
            get{ return this.m_thumbColDispMode; }
        }

        public class RetrieveItemArgs
        {
            /// <summary>
            /// Item index in the virtual list, not a tile position.
            /// </summary>
            public int index;
            /// <summary>
            /// Tile to fill; Retrieve has already disposed and cleared its previous Image.
            /// </summary>
            public IThumbnailItem itemControl;
            /// <summary>
            /// Filled in by the RetrieveItem handler; Retrieve uses it only when the handler
            /// returns true.
            /// </summary>
            public string toolTip;
        }

        /// <summary>
        /// Returns whether e.toolTip should be shown on the tile.
        /// </summary>
        public delegate bool RetrieveItemEventHandler(object sender, RetrieveItemArgs e);
        public event RetrieveItemEventHandler RetrieveItem;

        /// <summary>
        /// For every Item* event raised from a tile, Index is the item index, that is, tile
        /// position plus firstItemIndex.
        /// </summary>
        public event ThumbnailItemUpdateEventHandler ItemUpdate;

        public event ThumbnailItemDoubleClickEventHandler ItemDoubleClick;

        public event ThumbnailItemDeleteEventHandler ItemDelete;

        public event ThumbnailItemSelectAllEventHandler ItemSelectAll;

        public event ThumbnailItemUnSelectAllEventHandler ItemUnSelectAll;

        public event ThumbnailItemMultiSelectEventHandler ItemMultiSelect;

        /// <descritopn>
        /// アイテムの仮想リストの個数
        /// </descritopn>
        private int itemCount = 0;
        /// <descritopn>
        /// サムネイルのリストの表示領域の添え字
        /// </descritopn>
        private int firstItemIndex = 0;
        /// <descritopn>
        /// アイテムのフォーカスされている添え字
        /// </descritopn>
        private int focusItemIndex = 0;
        /// <summary>
        /// Item index with the keyboard focus; RenewRetrieveItem pulls it back to itemCount - 1
        /// when the list shrinks.
        /// </summary>
        public int FocusItemIndex { get { return this.focusItemIndex; } }
        /// <summary>
        /// Number of tiles placed by the last RenewRetrieveItem; ProcessCmdKey treats offsets at or
        /// beyond it as off the tiles.
        /// </summary>
        private int enableItemCount = 0;
        private int advanceCount = 0;

        /// <descritopn>
        /// 並べ方向に対してのアイテム数
        /// </descritopn>
        private int rowCount = 0;
        /// <descritopn>
        /// 並べ方向に対してのアイテム数の最大数
        /// </descritopn>
        private int rowCountMaximum = 0;
        /// <descritopn>
        /// スクロールした場合に移動すベきアイテム退避量
        /// </descritopn>
        private int advanceThumbnailSize = 0;

        /// <descritopn>
        /// 並べ方向のフラグ
        /// </descritopn>
        private bool horizontally = false;
        /// <descritopn>
        /// 並べ方向のフラグ
        /// </descritopn>
        [Category("その他"),
         Description("アイテムを横並びに表示します。"),
         Browsable(true),
         RefreshProperties(RefreshProperties.Repaint)]
        public bool Horizontally {
            // Only stores the flag; the tile arrangement and the choice of scroll bar change at
            // the next ResizeScrollBar and RenewRetrieveItem.
            set{ this.horizontally = value; }
            get{ return this.horizontally; }
        }

        /// <descritopn>
        /// 並べ方向に対してのアイテム数の最大数
        /// </descritopn>
        [Category("その他"),
         Description("並び方向に並べるアイテム数に制限を設ける時に最大数を指定します。"),
         Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         SettingsBindable(true)]
        public int RowCountMaximum {
            // Zero means no limit; like Horizontally, it takes effect at the next layout.
            set{ this.rowCountMaximum = value; }
            get{ return this.rowCountMaximum; }
        }

        /// <descritopn>
        /// アイテムの仮想リストの個数
        /// </descritopn>
        [Category("その他"),
         Description("アイテムの仮想リストの個数を設定します。"),
         Browsable(true),
         RefreshProperties(RefreshProperties.Repaint)]
        public int ItemCount {
            set{
                // The pool is rebuilt when there is none, when its size equals the old count (it
                // was capped by that count and may now be too small), or when the count shrinks.
                // For example, 5 items with a pool of 5 growing to 100 rebuilds, while 100 items
                // with a pool of 12 growing to 150 only relays out.
                bool newList = (this.thmCtrlList.Count == 0 || this.thmCtrlList.Count == this.itemCount || this.itemCount > value);
                this.itemCount = value;
                if(this.createItem != null){
                    if(newList){
                        this.CreateThmCtrlList();
                    }else{
                        this.RenewRetrieveItem();
                        this.ResizeScrollBar();
                    }
                }
            }
            get { return this.itemCount; }
        }

        /// <descritopn>
        /// サムネイルのサイズ
        /// </descritopn>
        public event PropertyChangedEventHandler PropertyChanged;
        [RefreshProperties(RefreshProperties.Repaint),
         Category("その他"),
         Description("サムネイルの大きさを指定します。"),
         Browsable(true),
         SettingsBindable(true)]
        public int ThumbnailImageSize {
            // Rebuilds the pool at the new size and seeks back to the item that was first on
            // screen. Seek recomputes the pixel position from the item length that
            // RenewRetrieveItem has just stored in advanceThumbnailSize.
            set{
                this.thumbnailImageSize = value;
                if( this.PropertyChanged!=null ){
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ThumbnailImageSize") );
                }
                if(this.createItem != null){
                    int newIndex = this.firstItemIndex;
                    this.CreateThmCtrlList();
                    this.RenewRetrieveItem();
                    this.Seek(newIndex);
                }
            }
            get { return this.thumbnailImageSize; }
        }

        public ThumbnailView(){
            InitializeComponent();
            // Selectable lets the view take the focus so ProcessCmdKey sees arrow keys; the
            // double-buffer styles reduce flicker while tiles move.
            this.SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.thmCtrlList = new List<IThumbnailItem>();
            // With the pool still empty, this only places and hides the scroll bars.
            this.ResizeScrollBar();
            // Idle is a static application event, so Dispose takes this handler off again.
            Application.Idle += new EventHandler(Retrieve);
            this.MouseWheel += new MouseEventHandler(mouseWheel);
        }

        /// <summary>
        /// Every tile gets the whole view size rather than its own size. This runs on each layout
        /// and retrieval, so mode and size changes reach reused tiles.
        /// </summary>
        private void SetThumbnailDispInfo(IThumbnailItem item){
            item.ThumbColDispMode = this.m_thumbColDispMode;
            item.SetViewSize(this.Size);
        }

        /// <summary>
        /// Disposes every existing tile before building the new pool, so any tile a host still
        /// holds is disposed as well.
        /// </summary>
        public void CreateThmCtrlList(){
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                this.thmCtrlList[i].Dispose();
            }
            this.thmCtrlList.RemoveRange(0, this.thmCtrlList.Count);
            // Reached with createItem null, the pool is left empty.
            if(this.createItem == null){
                MessageBox.Show("ASSART!! ThumbnailViewにサムネイル生成delegateのcreateItemがセットされていません");
                return;
            }
            IThumbnailItem sample = this.createItem();
            SetThumbnailDispInfo(sample);
            int imageSize = this.thumbnailImageSize;
            sample.SetImageSize(imageSize);
            // A sample tile gives the size, and the pool covers one extra column and two extra
            // rows so partly visible tiles have controls. For a 516 x 264 view and 160 x 160 tiles
            // this is (3 + 1) * (1 + 2) = 12 tiles, or fewer if itemCount is smaller.
            int count = (this.Width / sample.Size.Width + 1) * (this.Height / sample.Size.Height + 2);
            sample.Dispose();
            if(count > this.itemCount){
                count = this.itemCount;
            }
            for(int i = 0; i < count; i++){
                IThumbnailItem item = this.createItem();
                ((Control)item).TabStop = false;
                SetThumbnailDispInfo(item);
                item.ThumbnailItemUpdate += new ThumbnailItemUpdateEventHandler(ThumbnailItemUpdateEvent);
                item.ThumbnailItemDoubleClick += new ThumbnailItemDoubleClickEventHandler(ThumbnailItemDoubleClickEvent);
                item.ThumbnailItemDelete += new ThumbnailItemDeleteEventHandler(ThumbnailItemDeleteEvent);
                item.ThumbnailItemSelectAll += new ThumbnailItemSelectAllEventHandler(ThumbnailItemSelectAllEvent);
                item.ThumbnailItemUnSelectAll += new ThumbnailItemUnSelectAllEventHandler(ThumbnailItemUnSelectAllEvent);
                item.SetImageSize(this.thumbnailImageSize);
                this.Controls.Add((Control)item);
                // Temporary position; RenewRetrieveItem places each tile that shows an item.
                item.Location = new Point(i * item.Size.Width, 0);
                this.thmCtrlList.Add(item);
            }
            // The scroll range is set first, then the layout that reads the scroll position.
            this.ResizeScrollBar();
            this.RenewRetrieveItem();
        }

        /// <summary>
        /// Shows only the bar for the scroll direction, and only when the lines are longer than the
        /// view. It also refreshes rowCount and advanceThumbnailSize from the first tile.
        /// </summary>
        private void ResizeScrollBar(){
            // Returns quietly if called before the bars or the pool list exist.
            if(this.vScrollBar1 == null || this.hScrollBar1 == null || this.thmCtrlList == null){
                return;
            }
            this.vScrollBar1.Hide();
            this.hScrollBar1.Hide();
            if(this.horizontally){
                int top = this.Height - this.hScrollBar1.Height;
                this.hScrollBar1.Location = new Point(0, top);
                this.hScrollBar1.Size = new Size(this.Width, this.hScrollBar1.Height);
            }else{
                int left = this.Width - this.vScrollBar1.Width;
                this.vScrollBar1.Location = new Point(left, 0);
                this.vScrollBar1.Size = new Size(this.vScrollBar1.Width, this.Height);
            }
            if(this.thmCtrlList.Count == 0){
                return;
            }
            int viewBreadth;
            int viewLength;
            ScrollBar scrollBar;
            int itemBreadth;
            int itemLength;
            if(this.horizontally){
                viewBreadth = this.Height;
                scrollBar = this.hScrollBar1;
                viewLength = this.Width;
                itemBreadth = this.thmCtrlList[0].Size.Height;
                itemLength = this.thmCtrlList[0].Size.Width;
            }else{
                viewBreadth = this.Width;
                scrollBar = this.vScrollBar1;
                viewLength = this.Height;
                itemBreadth = this.thmCtrlList[0].Size.Width;
                itemLength = this.thmCtrlList[0].Size.Height;
            }
            this.advanceThumbnailSize = itemLength;
            // The vertical bar's width is taken off the breadth in either direction.
            viewBreadth -= this.vScrollBar1.Width;
            if(viewBreadth < 0 || itemBreadth == 0){
                return;
            }
            // Tiles across the breadth: at least 1, and at most RowCountMaximum when that is
            // non-zero. For example, (516 - 17) / 160 = 3.
            this.rowCount = viewBreadth / itemBreadth;
            if(this.rowCount == 0){
                this.rowCount = 1;
            }
            if(this.rowCountMaximum != 0 && this.rowCount > this.rowCountMaximum){
                this.rowCount = this.rowCountMaximum;
            }
            // Lines needed, rounded up: 10 items with rowCount 3 make 4 lines.
            int lines = this.itemCount / this.rowCount;
            if(this.itemCount % this.rowCount != 0){
                lines++;
            }
            // With 160-pixel lines and a 264-pixel view, 4 * 160 - 264 = 376 pixels to scroll.
            // Zero or less means everything fits, and the bar stays hidden.
            int scrollRange = lines * itemLength - viewLength;
            if(scrollRange <= 0){
                scrollBar.Maximum = 0;
                scrollBar.Value = 0;
                return;
            }
            scrollBar.LargeChange = itemLength;
            scrollBar.SmallChange = itemLength / 4;
            // Maximum is the range plus one page, so Maximum - LargeChange, the bound that Seek
            // and ScrollThumbnail clamp to, equals the range: 376 + 160 = 536, and 536 - 160 =
            // 376. SmallChange is a quarter line, here 40.
            scrollBar.Maximum = scrollRange + itemLength;
            if(scrollBar.LargeChange >= scrollBar.Maximum){
                scrollBar.LargeChange = scrollRange / 2;
                scrollBar.SmallChange = scrollBar.LargeChange / 2;
            }
            scrollBar.Show();
        }

        private void ThumbnailView_Resize(object sender, EventArgs e){
            // Without the left button down, the pool is rebuilt at once. While the button is held,
            // as in a drag, the rebuild waits until Retrieve sees the button released.
            if((Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left){
                if(this.createItem != null){
                    this.CreateThmCtrlList();
                }
            }else{
                this.resized = true;
                this.timer1.Enabled = true;
            }
            this.ResizeScrollBar();
        }

        /// <summary>
        /// Shared by both scroll bars; each scroll step relays out the tiles and queues fresh
        /// retrievals.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e){
            this.RenewRetrieveItem();
        }

        /// <summary>
        /// Without a RetrieveItem handler nothing is filled, the resized flag stays set and the
        /// timer keeps running.
        /// </summary>
        private void Retrieve(object sender, EventArgs e){
            if(this.RetrieveItem == null){
                return;
            }
            if((Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left){
                if(this.resized && this.createItem != null){
                    // CreateThmCtrlList ends in RenewRetrieveItem, which refills retrieveItemList,
                    // so the loop below fills the new pool in the same call.
                    this.CreateThmCtrlList();
                }
                this.resized = false;
            }
            this.timer1.Enabled = false;
            if(this.retrieveItemList != null){
                foreach(RetrieveItemArgs args in this.retrieveItemList){
                    IThumbnailItem item = args.itemControl;
                    // The old image is disposed before the host is asked, so a handler that
                    // assigns no image leaves the tile blank.
                    if(item.Image != null){
                        item.Image.Dispose();
                        item.Image = null;
                    }
                    bool hasToolTip = this.RetrieveItem(this, args);
                    // The tool tip is set when the host returns true; otherwise the tile's tip is
                    // removed, so a reused tile never shows the tip of its previous item.
                    this.toolTip1.SetToolTip(item.ToolTipArea, hasToolTip ? args.toolTip : null);
                    if(hasToolTip){
                        this.toolTip1.Active = true;
                    }
                    SetThumbnailDispInfo(item);
                    item.Refresh();
                }
                this.retrieveItemList = null;
            }
        }

        /// <summary>
        /// Queues one item for a new retrieval when it is on a tile: with firstItemIndex 6, index 8
        /// maps to tile 2. An index off the tiles queues nothing, though the timer is still
        /// started.
        /// </summary>
        public void RefreshItem(int index){
            if(this.RetrieveItem == null){
                return;
            }
            int offset = index - this.firstItemIndex;
            if(this.retrieveItemList == null){
                this.retrieveItemList = new List<RetrieveItemArgs>();
            }
            if(offset >= 0 && offset < this.thmCtrlList.Count){
                IThumbnailItem item = this.thmCtrlList[offset];
                SetThumbnailDispInfo(item);
                RetrieveItemArgs args = new RetrieveItemArgs();
                args.index = index;
                args.itemControl = this.thmCtrlList[offset];
                this.retrieveItemList.Add(args);
            }
            this.timer1.Enabled = true;
        }

        /// <summary>
        /// Reads the size from thmCtrlList[0], so it requires a non-empty pool. CreateThmCtrlList
        /// provides one whenever itemCount &gt; 0, and is called first while the pool is empty.
        /// </summary>
        public void RenewRetrieveItem(){
            if(this.itemCount == 0){
                return;
            }
            if(this.createItem == null){
                MessageBox.Show("ASSART!! ThumbnailViewにサムネイル生成delegateのcreateItemがセットされていません");
                return;
            }
            // ItemCount set before createItem leaves the pool empty; it is built here, and
            // CreateThmCtrlList comes back to lay it out.
            if(this.thmCtrlList.Count == 0){
                this.CreateThmCtrlList();
                return;
            }
            this.SuspendLayout();
            int viewBreadth;
            int viewLength;
            ScrollBar scrollBar;
            int itemBreadth;
            int itemLength;
            if(this.horizontally){
                viewBreadth = this.Height;
                scrollBar = this.hScrollBar1;
                viewLength = this.Width;
                itemBreadth = this.thmCtrlList[0].Size.Height;
                itemLength = this.thmCtrlList[0].Size.Width;
            }else{
                viewBreadth = this.Width;
                scrollBar = this.vScrollBar1;
                viewLength = this.Height;
                itemBreadth = this.thmCtrlList[0].Size.Width;
                itemLength = this.thmCtrlList[0].Size.Height;
            }
            this.advanceThumbnailSize = itemLength;
            viewBreadth -= this.vScrollBar1.Width;
            int scrollPos = scrollBar.Value;
            if(viewBreadth < 0 || itemBreadth == 0){
                this.ResumeLayout(false);
                return;
            }
            this.rowCount = viewBreadth / itemBreadth;
            if(this.rowCount == 0){
                this.rowCount = 1;
            }
            if(this.rowCountMaximum != 0 && this.rowCount > this.rowCountMaximum){
                this.rowCount = this.rowCountMaximum;
            }
            int limit = viewLength;
            int used = 0;
            this.retrieveItemList = new List<RetrieveItemArgs>();
            // After the list shrinks, the focus moves to the last item; an empty list has already
            // returned above.
            if(this.focusItemIndex >= this.itemCount){
                this.focusItemIndex = this.itemCount - 1;
            }
            // Walks every index from 0 until a line starts below the view, so the first visible
            // index is found by scanning.
            for(int index = 0; index < this.itemCount; index++){
                // along is the line's offset from the top of the view after scrolling, and across
                // is the item's position within the line. With rowCount 3, 160-pixel tiles and
                // scroll position 200, index 3 lands at along -40, so it is partly visible and
                // becomes firstItemIndex. Index 9, at along 280, ends the walk in a 264-pixel
                // view.
                int along = index / this.rowCount * itemLength - scrollPos;
                int across = index % this.rowCount * itemBreadth;
                if(along > limit){
                    break;
                }
                // Lines wholly above the view are skipped; across is never negative, so only along
                // decides.
                if(along + itemLength > 0 && across + itemBreadth >= 0){
                    if(used == 0){
                        this.firstItemIndex = index;
                    }
                    // Indices beyond the pool are not shown, even if they would fit.
                    if(used >= this.thmCtrlList.Count){
                        break;
                    }
                    IThumbnailItem item = this.thmCtrlList[used];
                    item.ItemFocused = (index == this.focusItemIndex);
                    SetThumbnailDispInfo(item);
                    if(this.RetrieveItem != null){
                        RetrieveItemArgs args = new RetrieveItemArgs();
                        args.index = index;
                        args.itemControl = this.thmCtrlList[used];
                        this.retrieveItemList.Add(args);
                        // Tiles are placed only when a RetrieveItem handler exists; without one
                        // they keep their old positions.
                        Point location = this.horizontally ? new Point(along, across) : new Point(across, along);
                        item.Location = location;
                    }
                    item.Show();
                    used++;
                }
            }
            // In the example above, indices 3 to 8 fill tiles 0 to 5, so enableItemCount is 6 and
            // tiles 6 to 11 are hidden.
            this.enableItemCount = used;
            this.advanceCount = used / this.rowCount;
            for(; used < this.thmCtrlList.Count; used++){
                this.thmCtrlList[used].Hide();
            }
            // Retrieve runs on the next tick or idle and fills the queued tiles.
            this.timer1.Enabled = true;
            this.ResumeLayout(false);
        }

        public void Seek(int index){
            if(this.rowCount != 0){
                Console.WriteLine("Thumbnail View Seek {0}", index);
                int line = index / this.rowCount;
                ScrollBar scrollBar;
                if(this.horizontally){
                    scrollBar = this.hScrollBar1;
                }else{
                    scrollBar = this.vScrollBar1;
                }
                int pos = this.advanceThumbnailSize * line;
                // Maximum - LargeChange is the last position ResizeScrollBar allows; if it is
                // negative, the next check clamps the position to 0.
                if(pos > scrollBar.Maximum - scrollBar.LargeChange){
                    pos = scrollBar.Maximum - scrollBar.LargeChange;
                }
                if(pos < 0){
                    pos = 0;
                }
                scrollBar.Value = pos;
            }
            this.RenewRetrieveItem();
        }

        /// <summary>
        /// Clears the tiles' selection flags and sets the focus by item index. Seek then scrolls
        /// the last line into view, and RenewRetrieveItem marks the tile showing it as focused.
        /// </summary>
        public void FocusLastThumbnail(){
            int lastIndex = this.itemCount - 1;
            if(lastIndex < 0){
                return;
            }
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                this.thmCtrlList[i].Selected = false;
            }
            this.focusItemIndex = lastIndex;
            this.Seek(lastIndex);
        }

        public void FocusThumbnailAtIndex(int index){
            // index is a tile position in the pool, not an item index.
            if(index < 0 || index >= this.thmCtrlList.Count){
                return;
            }
            // Acts as a click on that tile, so the current Shift and Ctrl state still shapes the
            // selection.
            ThumbnailItemUpdateArgs args = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, this.thmCtrlList[index]);
            ThumbnailItemUpdateEvent(this.thmCtrlList[index], args);
        }

        private void SelectClearControl(){
            // A click or arrow key with Shift or Ctrl held keeps the existing selection. Otherwise
            // every tile is deselected, and the host is told with SelectClear, index 0 and no
            // item.
            if((Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0){
                for(int i = 0; i < this.thmCtrlList.Count; i++){
                    this.thmCtrlList[i].Selected = false;
                }
                if(this.ItemUpdate != null){
                    this.ItemUpdate(this, new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.SelectClear, null));
                }
            }
        }

        private void ThumbnailItemUpdateEvent(object sender, ThumbnailItemUpdateArgs e){
            // Without Ctrl, the host is first asked to drop its whole selection, with the view
            // itself passed as the item.
            if((Control.ModifierKeys & Keys.Control) == 0){
                ThumbnailItemUpdateArgs unselectArgs = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, this);
                if(this.ItemUnSelectAll != null){
                    this.ItemUnSelectAll(this, unselectArgs);
                }
            }
            SelectClearControl();
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                this.thmCtrlList[i].ItemFocused = false;
            }
            // A sender not in the pool gets no focus and raises no ItemUpdate.
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                if(this.thmCtrlList[i] == sender){
                    this.thmCtrlList[i].ItemFocused = true;
                    if((Control.ModifierKeys & Keys.Control) != 0){
                        // Ctrl toggles the tile and reports Select or NonSelect; a plain click
                        // selects the tile and keeps the type the tile sent.
                        this.thmCtrlList[i].Selected = !this.thmCtrlList[i].Selected;
                        if(this.thmCtrlList[i].Selected){
                            e.Type = ThumbnailItemUpdateArgs.UpdateType.Select;
                        }else{
                            e.Type = ThumbnailItemUpdateArgs.UpdateType.NonSelect;
                        }
                    }else{
                        this.thmCtrlList[i].Selected = true;
                    }
                    e.Index = i + this.firstItemIndex;
                    this.focusItemIndex = e.Index;
                    e.Item = this.thmCtrlList[i];
                    if(this.ItemUpdate != null){
                        this.ItemUpdate(this, e);
                    }
                    break;
                }
            }
            if((Control.ModifierKeys & Keys.Shift) != 0){
                int startIndex;
                int endIndex;
                // The range runs between the anchor and the new focus in either order: anchor 4
                // and a Shift click on item 9 give 4 to 9.
                if(this.selectOriginIndex > this.focusItemIndex){
                    startIndex = this.focusItemIndex;
                    endIndex = this.selectOriginIndex;
                }else{
                    endIndex = this.focusItemIndex;
                    startIndex = this.selectOriginIndex;
                }
                // The host receives the range before it is clamped to the items on the tiles.
                if(this.ItemMultiSelect != null){
                    ThumbnailItemMultiSelectArgs multiArgs = new ThumbnailItemMultiSelectArgs(startIndex, endIndex);
                    this.ItemMultiSelect(this, multiArgs);
                }
                // Clamped to the items on tiles: with firstItemIndex 6 and 12 tiles, 4 to 9
                // becomes 6 to 9. That marks tiles 0 to 3 and raises ItemUpdate for each, reusing
                // the same e.
                if(startIndex < this.firstItemIndex){
                    startIndex = this.firstItemIndex;
                }
                if(endIndex >= this.firstItemIndex + this.thmCtrlList.Count){
                    endIndex = this.firstItemIndex + this.thmCtrlList.Count - 1;
                }
                // i is an item index; its tile is i - firstItemIndex.
                for(int i = startIndex; i <= endIndex; i++){
                    this.thmCtrlList[i - this.firstItemIndex].Selected = true;
                    e.Index = i;
                    e.Item = this.thmCtrlList[i - this.firstItemIndex];
                    if(this.ItemUpdate != null){
                        this.ItemUpdate(this, e);
                    }
                }
            }else{
                // A click without Shift moves the anchor to the clicked item.
                this.selectOriginIndex = this.focusItemIndex;
            }
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                this.thmCtrlList[i].Refresh();
            }
            // Child tiles are included, so every tile redraws its new focus and selection.
            this.Invalidate(true);
        }

        /// <summary>
        /// Like the delete and select-all handlers below, this turns the sending tile into an item
        /// index and forwards the tile's own args. A sender not in the pool raises nothing.
        /// </summary>
        private void ThumbnailItemDoubleClickEvent(object sender, ThumbnailItemUpdateArgs e){
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                if(this.thmCtrlList[i] == sender){
                    e.Index = i + this.firstItemIndex;
                    e.Item = this.thmCtrlList[i];
                    if(this.ItemDoubleClick != null){
                        this.ItemDoubleClick(this, e);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The view changes no state here; only the host's ItemDelete handler sees the request.
        /// </summary>
        private void ThumbnailItemDeleteEvent(object sender, ThumbnailItemUpdateArgs e){
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                if(this.thmCtrlList[i] == sender){
                    e.Index = i + this.firstItemIndex;
                    e.Item = this.thmCtrlList[i];
                    if(this.ItemDelete != null){
                        this.ItemDelete(this, e);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Forwards a select-all request made on a tile; the view sets no tile's Selected flag
        /// itself.
        /// </summary>
        private void ThumbnailItemSelectAllEvent(object sender, ThumbnailItemUpdateArgs e){
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                if(this.thmCtrlList[i] == sender){
                    e.Index = i + this.firstItemIndex;
                    e.Item = this.thmCtrlList[i];
                    if(this.ItemSelectAll != null){
                        this.ItemSelectAll(this, e);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Forwards the tile's unselect-all request with its item index; the tile flags are left as
        /// they are.
        /// </summary>
        private void ThumbnailItemUnSelectAllEvent(object sender, ThumbnailItemUpdateArgs e){
            for(int i = 0; i < this.thmCtrlList.Count; i++){
                if(this.thmCtrlList[i] == sender){
                    e.Index = i + this.firstItemIndex;
                    e.Item = this.thmCtrlList[i];
                    if(this.ItemUnSelectAll != null){
                        this.ItemUnSelectAll(this, e);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Repaints so the drawing can follow the focus change.
        /// </summary>
        protected override void OnGotFocus(EventArgs e){
            base.OnGotFocus(e);
            Console.WriteLine("OnGotFocus {0} !!", this.Focused);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e){
            base.OnLostFocus(e);
            Console.WriteLine("OnLostFocus {0} !!", this.Focused);
            this.Invalidate();
        }

        /// <summary>
        /// Only logs; the bars are separate child controls whose Scroll events go to
        /// hScrollBar1_Scroll.
        /// </summary>
        private void ThumbnailView_Scroll(object sender, ScrollEventArgs e){
            Console.WriteLine("Scroll Event{0} !!", e);
        }

        protected override void OnKeyDown(KeyEventArgs e){
            Console.WriteLine("KeyDown Event{0} !!", e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Ignored while any mouse button is held. Delta is positive when the wheel turns away from
        /// the user, so it is negated: one notch of 120 scrolls 120 pixels back toward the top.
        /// </summary>
        private void mouseWheel(object sender, MouseEventArgs e){
            if(e.Button != MouseButtons.None){
                return;
            }
            this.ScrollThumbnail(-e.Delta);
        }

        /// <summary>
        /// Moves the bar by delta pixels within Minimum and Maximum - LargeChange, then relays out.
        /// The Minimum check comes last, so when Maximum is 0 because everything fits, the value
        /// ends at Minimum.
        /// </summary>
        protected void ScrollThumbnail(int delta){
            ScrollBar scrollBar;
            if(!this.horizontally){
                scrollBar = this.vScrollBar1;
            }else{
                scrollBar = this.hScrollBar1;
            }
            int pos = scrollBar.Value + delta;
            if(pos > scrollBar.Maximum - scrollBar.LargeChange){
                pos = scrollBar.Maximum - scrollBar.LargeChange;
            }
            if(pos < scrollBar.Minimum){
                pos = scrollBar.Minimum;
            }
            scrollBar.Value = pos;
            this.RenewRetrieveItem();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData){
            bool handled = false;
            // Ctrl+A and Ctrl+Shift+A raise the host events here, then fall through to the key
            // switch below, whose default hands them on to the base class.
            if(msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN){
                switch(keyData){
                case Keys.Control | Keys.A:
                    if(this.ItemSelectAll != null){
                        ThumbnailItemUpdateArgs selectAllArgs = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, this);
                        this.ItemSelectAll(this, selectAllArgs);
                    }
                    break;
                case Keys.Control | Keys.Shift | Keys.A:
                    if(this.ItemUnSelectAll != null){
                        ThumbnailItemUpdateArgs unselectAllArgs = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, this);
                        this.ItemUnSelectAll(this, unselectAllArgs);
                    }
                    break;
                }
                int horizontalStep;
                int verticalStep;
                // Up and Down cross lines, and Left and Right move within a line: in a vertical
                // layout with rowCount 3, Down adds 3 and Right adds 1.
                if(this.horizontally){
                    horizontalStep = this.rowCount;
                    verticalStep = 1;
                }else{
                    horizontalStep = 1;
                    verticalStep = this.rowCount;
                }
                // offset is the focused item's tile position; after a move it may be negative or
                // past enableItemCount.
                int offset = this.focusItemIndex - this.firstItemIndex;
                ThumbnailItemUpdateArgs.UpdateType updateType = ThumbnailItemUpdateArgs.UpdateType.Select;
                Console.WriteLine("KeyDown Event{0} !!", keyData.ToString("X"));
                bool anySelected = false;
                switch(keyData & Keys.KeyCode){
                case Keys.Up:
                    offset -= verticalStep;
                    handled = true;
                    break;
                case Keys.Down:
                    offset += verticalStep;
                    handled = true;
                    break;
                case Keys.Left:
                    offset -= horizontalStep;
                    handled = true;
                    break;
                case Keys.Right:
                    offset += horizontalStep;
                    handled = true;
                    break;
                case Keys.Space:
                    handled = true;
                    updateType = ThumbnailItemUpdateArgs.UpdateType.SpaceKey;
                    break;
                case Keys.Delete:
                    // With no selected tile, the key is swallowed and nothing is raised.
                    for(int i = 0; i < this.thmCtrlList.Count; i++){
                        if(this.thmCtrlList[i].Selected){
                            anySelected = true;
                            break;
                        }
                    }
                    if(!anySelected){
                        return true;
                    }
                    if(this.ItemDelete != null){
                        ThumbnailItemUpdateArgs deleteArgs = new ThumbnailItemUpdateArgs(0, ThumbnailItemUpdateArgs.UpdateType.Select, this);
                        this.ItemDelete(this, deleteArgs);
                    }
                    handled = true;
                    break;
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
                }
                // One line above the tiles: scroll back one line and move offset down by rowCount.
                // With lines aligned, rowCount 3, firstItemIndex 3 and focus on 4, Up gives -2;
                // after the scroll firstItemIndex is 0, and offset 1 selects item 1. At
                // firstItemIndex 0, no scroll happens.
                if(offset < 0 && this.firstItemIndex > 0 && offset + this.rowCount >= 0){
                    this.ScrollThumbnail(-this.advanceThumbnailSize);
                    offset += this.rowCount;
                }
                // Past the last placed tile while items remain: scroll forward one line. With
                // firstItemIndex 0, 6 placed tiles and focus on 4, Down gives 7; after the scroll
                // firstItemIndex is 3, and offset 4 is item 7.
                if(offset >= this.enableItemCount && offset + this.firstItemIndex < this.itemCount){
                    this.ScrollThumbnail(this.advanceThumbnailSize);
                    offset -= this.rowCount;
                }
                // A move that still lands off the tiles, such as Up on the first line at the top,
                // changes nothing, yet the key counts as handled.
                if(offset >= 0 && offset < this.enableItemCount){
                    // Only Space skips clearing; other keys replace the selection unless Shift or
                    // Ctrl is held.
                    if(updateType == ThumbnailItemUpdateArgs.UpdateType.Select){
                        SelectClearControl();
                    }
                    if(this.thmCtrlList.Count > 0){
                        // The old focus is looked up as a tile; scrolled off the tiles, it has none
                        // to clear.
                        int oldOffset = this.focusItemIndex - this.firstItemIndex;
                        if(oldOffset >= 0 && oldOffset < this.thmCtrlList.Count){
                            this.thmCtrlList[oldOffset].ItemFocused = false;
                        }
                        this.focusItemIndex = offset + this.firstItemIndex;
                        this.thmCtrlList[offset].ItemFocused = true;
                        // Space toggles the focused tile and reports Select or NonSelect; the
                        // other keys select it.
                        if(updateType == ThumbnailItemUpdateArgs.UpdateType.SpaceKey){
                            this.thmCtrlList[offset].ItemFocused = true;
                            this.thmCtrlList[offset].Selected = !this.thmCtrlList[offset].Selected;
                            if(this.thmCtrlList[offset].Selected){
                                updateType = ThumbnailItemUpdateArgs.UpdateType.Select;
                            }else{
                                updateType = ThumbnailItemUpdateArgs.UpdateType.NonSelect;
                            }
                        }else{
                            this.thmCtrlList[offset].Selected = true;
                        }
                        if(this.ItemUpdate != null){
                            // The host gets the item index, not the tile position, together with
                            // the tile.
                            ThumbnailItemUpdateArgs updateArgs = new ThumbnailItemUpdateArgs(this.focusItemIndex, updateType, null);
                            updateArgs.Item = this.thmCtrlList[offset];
                            this.ItemUpdate(this, updateArgs);
                        }
                    }
                }
                this.Invalidate(true);
            }
            if(handled){
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void ThumbnailView_Load(object sender, EventArgs e){
        }

        /// <summary>
        /// Counts the view as focused when it or any direct child, such as a tile, holds the focus;
        /// controls nested deeper are only logged.
        /// </summary>
        public override bool Focused {
            get {
                if (base.Focused) {
                    return true;
                }
                foreach (Control c in this.Controls) {
                    if (c.Controls.Count>0) {
                        Console.WriteLine(">> Focused Nest Control :{0}", c.Name );
                    }
                    if (c.Focused) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
