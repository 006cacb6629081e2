/*
 * Wraps a PictureBox image and keeps plain selection and focus flags, alongside two static drawing
 * helpers. GetControlRectangle finds where a control's picture actually lands, and DrawShadow
 * paints a fading drop shadow beside and below a rectangle during a Paint event. The shadow is
 * drawn outside the rectangle's right and bottom edges, so the rectangle passed in must leave that
 * margin free to show it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WeldaVia
{
    public class ThumbnailItemHelper
    {
        private PictureBox pictureBox;

        /// <summary>
        /// Reads and writes go straight to the PictureBox's Image, with no copy held here.
        /// </summary>
        public System.Drawing.Image Image
        {
            get { return pictureBox.Image; }
            set { pictureBox.Image = value; }
        }

        // these should be overloaded
        public Control ToolTipArea { get { return null; } }
        /// <summary>
        /// FileIndex, LabelName, Check, Index and Attribute return fixed values and discard
        /// anything assigned to them.
        /// </summary>
        public String FileIndex { get { return ""; } set { } }
        public String LabelName { get { return ""; } set { } }
        public bool Check { get { return false; } set { } }
        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }
        bool itemFocused;
        public bool ItemFocused
        {
            get { return itemFocused; }
            set { itemFocused = value; }
        }
        public int Index { get { return 0; } set { } }
        public EDSDKOriginal.EdsFileAttribute Attribute { set { } }
        public static Rectangle GetControlRectangle(Control ctrl)
        {
            Rectangle rect;
            // The exact type comparison means a class derived from PictureBox falls to the
            // DisplayRectangle branch even in Zoom mode.
            if (ctrl.GetType() == typeof(PictureBox) && ((PictureBox)ctrl).SizeMode == PictureBoxSizeMode.Zoom 
                && ((PictureBox)ctrl).Image != null)
            {
                PictureBox pb = ((PictureBox)ctrl);
                float resizeRate;
                int resizedWidth, resizedHeight;
                // Scales by the smaller of the two axis ratios, as Zoom does. For example, a
                // 400x300 image in a 100x60 box gives a rate of 0.2 and is drawn at 80x60, offset
                // (10, 0) from the box's Location.
                resizeRate = Math.Min((float)pb.Width / pb.Image.Size.Width, (float)pb.Height / pb.Image.Size.Height);
                    // Resized Image size
                resizedWidth = (int)(pb.Image.Size.Width * resizeRate);
                // The int casts truncate, so the computed size can fall a pixel short of the drawn
                // image.
                resizedHeight = (int)(pb.Image.Size.Height * resizeRate);
                    // Image position
                rect = new Rectangle(pb.Location.X + (pb.Width - resizedWidth) / 2, pb.Location.Y + (pb.Height - resizedHeight) / 2, resizedWidth, resizedHeight);
            }
            else
            {
                // DisplayRectangle is in the control's own client coordinates, unlike the branch
                // above, which is offset by Location into the parent's coordinates.
                rect = ctrl.DisplayRectangle;
            }

            return rect;

        }

        public static void DrawShadow(PaintEventArgs pe, Rectangle rect)
        {
            // The shadow is three pixels thick and starts at alpha 80 on a 0 to 255 scale.
            int shadowWidth = 3;
            int alpha = 80;
            using (Brush brush = new SolidBrush(Color.FromArgb(alpha, 0, 0, 0)))
            {
                // The right strip starts shadowWidth below the top and ends at Bottom, and the
                // bottom strip runs from Left+3 to Right+3, so together they cover the lower right
                // corner once.
                pe.Graphics.FillRectangle(brush, rect.Right, rect.Top + shadowWidth, shadowWidth, rect.Height - shadowWidth); 
                pe.Graphics.FillRectangle(brush, rect.Left + shadowWidth, rect.Bottom, rect.Width, shadowWidth); 
                for (int i = 0; i < 4; ++i)
                {
                    // Integer math fades alpha across the four lines as 80 to 48, 28, 16, then 9.
                    alpha = alpha*3/5;
                    using (Pen p = new Pen(Color.FromArgb(alpha, 0, 0, 0), 1.0f))
                    {
                        // Vertical lines step outward past the right strip, one pixel further each
                        // pass.
                        pe.Graphics.DrawLine(p,
                            new Point(rect.Right + shadowWidth + i,
                                      rect.Top + shadowWidth),
                            new Point(rect.Right + shadowWidth + i,
                                      rect.Bottom + shadowWidth));
                        // Short horizontal lines step upward from Top+2 to Top-1, softening the
                        // top end of the right strip.
                        pe.Graphics.DrawLine(p,
                            new Point(rect.Right,
                                      rect.Top + shadowWidth - i - 1),
                            new Point(rect.Right + shadowWidth,
                                      rect.Top + shadowWidth - i - 1));
                        // Horizontal lines step downward past the bottom strip.
                        pe.Graphics.DrawLine(p,
                            new Point(rect.Left + shadowWidth,
                                      rect.Bottom + shadowWidth + i),
                            new Point(rect.Right + shadowWidth - 1,
                                      rect.Bottom + shadowWidth + i));
                        // Short vertical lines step leftward from Left+2 to Left-1, softening the
                        // left end of the bottom strip.
                        pe.Graphics.DrawLine(p,
                            new Point(rect.Left + shadowWidth - i - 1,
                                      rect.Bottom),
                            new Point(rect.Left + shadowWidth - i - 1,
                                      rect.Bottom + shadowWidth));
                    }
                }
            }

        }
    }
}
