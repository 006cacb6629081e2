/*
 * Declares the contract for a thumbnail tile: its image, label, display mode, size and position,
 * selection and focus flags, visibility calls, and five events. Each event reports through
 * ThumbnailItemUpdateArgs, while the multi-select handler carries a start and end index instead.
 * The CreateThumbnailItem delegate returns an IThumbnailItem, so code holding it can make items
 * without naming a concrete control type.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WeldaVia
{
    ///<summary>
    /// EDSDK における CreateThumbnailView のコントロールを作成
    ///</summary>
    public delegate IThumbnailItem CreateThumbnailItem();
    ///<summary>
    ///  追加表示モードで定義されている enumeration
    ///</summary>
    public enum EnumThumbColDispMode : uint{
        /// <summary>
        /// Values are fixed explicitly as uint, so casting an EnumThumbColDispMode to or from a
        /// number gives 0 through 3 in the order listed.
        /// </summary>
        kEnumThumbColDispMode_Single = 0x00000000,
        kEnumThumbColDispMode_Multi  = 0x00000001,
        kEnumThumbColDispMode_MultiMiddle = 0x00000002, 
        kEnumThumbColDispMode_MultiLarge = 0x00000003 
    };

    public interface IThumbnailItem
    {
        EnumThumbColDispMode ThumbColDispMode
        {
            get;
            set;
        }
        //タイルビューの追加表示データ
        System.Drawing.Image Image{
            get;
            set;
        }
        /// <summary>
        /// SetImageSize takes a single int, while SetViewSize takes a full Size.
        /// </summary>
        void SetImageSize(int size);
        void SetViewSize(Size size);
        //選択状態の管理
        Control GetControl(String name);
        Control ToolTipArea
        {
            get;
        }
        String LabelName
        {
            get;
            set;
        }

        bool Selected
        {
            get;
            set;
        }
        bool ItemFocused
        {
            get;
            set;
        }

        Point Location
        {
            
            get;
            set;
        }
        Size Size
        {

            get;
            set;
        }

        /// <summary>
        /// The interface does not inherit IDisposable, so a using statement on an IThumbnailItem
        /// will not compile and Dispose has to be called directly.
        /// </summary>
        void Dispose();
        void Show();
        void Refresh();
        void Hide();
        // イベント
        event ThumbnailItemUpdateEventHandler ThumbnailItemUpdate;
        event ThumbnailItemDoubleClickEventHandler ThumbnailItemDoubleClick;
        event ThumbnailItemDeleteEventHandler ThumbnailItemDelete;
        event ThumbnailItemSelectAllEventHandler ThumbnailItemSelectAll;
        event ThumbnailItemUnSelectAllEventHandler ThumbnailItemUnSelectAll;
    }
    /// <summary>
    /// All five event delegates share this signature, so one handler method can be attached to
    /// several of the events and tell them apart by the args' Type and Index.
    /// </summary>
    public delegate void ThumbnailItemUpdateEventHandler(object sender, ThumbnailItemUpdateArgs e);

    public delegate void ThumbnailItemDoubleClickEventHandler(object sender, ThumbnailItemUpdateArgs e);

    public delegate void ThumbnailItemDeleteEventHandler(object sender, ThumbnailItemUpdateArgs e);

    public delegate void ThumbnailItemSelectAllEventHandler(object sender, ThumbnailItemUpdateArgs e);

    public delegate void ThumbnailItemUnSelectAllEventHandler(object sender, ThumbnailItemUpdateArgs e);
    /// <summary>
    /// This handler takes a start and end index rather than a single item index.
    /// </summary>
    public delegate void ThumbnailItemMultiSelectEventHandler(object sender, ThumbnailItemMultiSelectArgs e);

}
