/*
 * Supplies thumbnail drawing helpers: GetControlRectangle finds where a control's image is
 * actually painted, and DrawShadow paints a fading drop shadow outside a rectangle, so a Paint
 * handler can pass the first's result to the second. Both are static and use no instance state. An
 * instance forwards Image to its PictureBox field and keeps its own selected flag. Its other item
 * properties return constants and keep nothing assigned to them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CustomControl
{
    public class ThumbnailItemHelper
    {
        PictureBox pictureBox;
        bool selected;

        /// <summary>
        /// 表示するイメージを取得または設定します。
        /// </summary>
        public Image Image
        {
            get
            {
                return pictureBox.Image;
            }
            set
            {
                pictureBox.Image = value;
            }
        }

        /// <summary>
        /// 指定したコントロールで表示しているイメージの領域を取得します。
        /// 　　各サムネイルはPictureBoxコントロールSizeModeプロパティがZoomの状態で
        /// つくって貰うのが正しいですが、
        /// Zoomでない場合は占有領域=可視領域として扱いが可能なため
        /// 特にPictureBoxに対して機能としてオーバライドして
        /// 占有領域<>可視領域に対応はしていません（前提はSizeMode==Zoom）
        /// </summary>
        /// <param name="ctrl">Rectangleを取得するコントロール</param>
        /// <returns>指定したコントロールの表示しているイメージ領域の識別子</returns>
        public static Rectangle GetControlRectangle(Control ctrl)
        {
            Rectangle rect;
            // The type test is exact, so a class derived from PictureBox takes the else branch
            // even in Zoom mode. The null check keeps the ratio below from reading a missing
            // image.
            if (ctrl.GetType() == typeof(PictureBox) &&
                ((PictureBox)ctrl).SizeMode == PictureBoxSizeMode.Zoom &&
                ((PictureBox)ctrl).Image != null)
            {
                // Zoom表示対応
                PictureBox pictureBox = (PictureBox)ctrl;
                // The scale is the smaller of the two axis ratios, as Zoom uses. Example: image
                // 400x200 in a 100x100 box gives ratio 0.25, size 100x50, y offset 25.
                float fRatio;
                Rectangle ret;

                int nImageWidth;
                int nImageHeight;
                //原寸の比率を求めます
                fRatio = Math.Min((float)pictureBox.Width / pictureBox.Image.Size.Width,
                                    (float)pictureBox.Height / pictureBox.Image.Size.Height);

                //縮小した場合の画像イメージサイズを求めます
                nImageWidth = (int)(pictureBox.Image.Size.Width * fRatio);
                // The casts truncate, so a 333-pixel side at ratio 0.3 becomes 99, not 100. The
                // centring offsets below also use integer division.
                nImageHeight = (int)(pictureBox.Image.Size.Height * fRatio);

                //矩形領域オブジェクトの領域を求めます
                ret = new Rectangle(pictureBox.Location.X +
                                    ((pictureBox.Width - nImageWidth) / 2),
                                    pictureBox.Location.Y +
                                    ((pictureBox.Height - nImageHeight) / 2),
                                    nImageWidth,
                                    nImageHeight);

                //戻り値とします
                rect = ret;

            }
            else
            {
                // Zoom以外については占有範囲は可視範囲と同一視する
                rect = ctrl.DisplayRectangle;
            }
            // The Zoom branch adds the box's Location, so its result is in the parent's
            // coordinates. DisplayRectangle in the other branch is relative to the control's own
            // client area.
            return rect;
        }

        /// <summary>
        /// ToolTipを表示する領域のコントロールを取得します。
        /// </summary>
        public Control ToolTipArea
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// このコントロールに対して1観点で付与されるインデックスを取得または設定します。
        /// </summary>
        public string FileIndex
        {
            get
            {
                // Returns a constant, and the setter below discards the value, as do the setters
                // of LabelName, Check and Index.
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// 表示するラベルのテキストを取得または設定します。
        /// </summary>
        public string LabelName
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// チェックボックスの状態を取得または設定します。
        /// </summary>
        public bool Check
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// サムネイルアイテムが選択されているかどうかを取得または設定します。
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        /// <summary>
        /// このコントロールに対して1観点で付与されるインデックスを取得または設定します。
        /// </summary>
        public int Index
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }


        /// <summary>
        /// サムネイルの影を描画します。
        /// </summary>
        /// <param name="pe">影を描画する先のPaintEventArgs</param>
        /// <param name="rect">影を描画するサムネイルイメージの位置と大きさを次の矩形で表します</param>
        public static void DrawShadow(PaintEventArgs pe, Rectangle rect)
        {
            // pad is both the thickness of the solid bands and the offset where the fading lines
            // begin. max is the alpha (0-255) of the solid bands.
            int pad = 3;		//影のつける大きさ
            int max = 80;		//最も暗い色

            // The semi-transparent black blends with what is underneath. The right band runs from
            // pad below the top down to the bottom. The bottom band runs from pad right of the
            // left edge across to Right + pad. The top-right and bottom-left ends are left for the
            // tapering lines.
            using (Brush br = new SolidBrush(Color.FromArgb(max, 0, 0, 0)))
            {
                //Align.Right : 右側の線
                pe.Graphics.FillRectangle(br, rect.Right, rect.Top + pad, pad, rect.Height - pad);
                //Align.Bottom : 下側の線
                pe.Graphics.FillRectangle(br, rect.Left + pad, rect.Bottom, rect.Width, pad);

                for (int i = 0; i < 4; i++)
                {
                    // Alpha drops before each pass draws, so the four passes use 48, 28, 16 and 9
                    // (80*3/5=48, 48*3/5=28, 28*3/5=16, 16*3/5=9 with truncation), fading outward.
                    max = max * 3 / 5;
                    using (Pen pen = new Pen(Color.FromArgb(max, 0, 0, 0), 1))
                    {
                        //Align.Right : 右方
                        pe.Graphics.DrawLine(pen, new Point(rect.Right + pad + i, rect.Top + pad), new Point(rect.Right + pad + i, rect.Bottom + pad));
                        pe.Graphics.DrawLine(pen, new Point(rect.Right, rect.Top + pad - i - 1), new Point(rect.Right + pad, rect.Top + pad - i - 1));
                        //Align.Bottom : 下方
                        pe.Graphics.DrawLine(pen, new Point(rect.Left + pad, rect.Bottom + pad + i), new Point(rect.Right + pad - 1, rect.Bottom + pad + i));
                        // Each pass also steps one pixel further left here, and one pixel further
                        // up at the top-right cap, so both ends taper. The shadow reaches pad + 3
                        // = 6 pixels past the right and bottom edges, and the paint area must
                        // include that space to show it.
                        pe.Graphics.DrawLine(pen, new Point(rect.Left + pad - i - 1, rect.Bottom), new Point(rect.Left + pad - i - 1, rect.Bottom + pad));

                    }
                }

            }
        }
    }
}
