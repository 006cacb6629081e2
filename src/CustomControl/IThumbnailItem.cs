/*
 * Contracts between ThumbnailView and its items: the view builds each item through a
 * CreateThumbnailItem delegate, then sets its image, selection, focus, position and size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CustomControl
{
    /// <summary>
    /// ThumbnailView がアイテムを生成する delegate
    /// </summary>
    public delegate IThumbnailItem CreateThumbnailItem();

    /// <summary>
    /// Signature for ItemUpdate notifications that MainForm handles to keep selection and details
    /// in step.
    /// </summary>
    public delegate void ThumbnailItemUpdateEventHandler(object sender, ThumbnailItemUpdateArgs e);

    /// <summary>
    /// ThumbnailView に並ぶサムネイルアイテム
    /// </summary>
    public interface IThumbnailItem
    {
        Image Image { get; set; }
        Control ToolTipArea { get; }
        bool Selected { get; set; }
        bool ItemFocused { get; set; }
        Point Location { get; set; }
        Size Size { get; set; }
        void SetImageSize(Size viewSize, int size);
        void OnClicked(MouseEventArgs e);
    }
}
