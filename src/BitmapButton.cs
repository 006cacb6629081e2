/*
 * Draws a flat, borderless Windows Forms button as one of four bitmaps chosen by its display
 * state, followed by optional text and a focus rectangle. Mouse and focus overrides move a private
 * state between Normal, MouseOver, Focused and Disable. Each change made through the private
 * Status property raises ButtonStatusChanged and invalidates the control, so OnPaint redraws with
 * the image GetCurrentImage picks. Text is placed inside TextRegion by CalcTextTopLeft according
 * to TextAlign. The base Image, ImageList and ImageIndex are hidden from the property grid, and
 * the state images are set through ImageNormal, ImageFocused, ImageMouseOver and ImageDisabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WeldaVia
{
	public class BitmapButton : System.Windows.Forms.Button
	{
		/// <summary>
		/// Display states. None draws no image at all; each of the others picks its own image and
		/// falls back to ImageNormal.
		/// </summary>
		public enum ButtonStatus 
		{
			None,
			Normal,
			Focused,
			MouseOver,
			Disable
		}

		/// <summary>ボタンの描画色を無視して透過表示させる色</summary>
		private Color transparentColor = Color.Empty;
		/// <summary>ボタンの描画状態</summary>
		private ButtonStatus status = ButtonStatus.Normal;

		/// <summary>
		/// Backing delegate for ButtonStatusChanged. Only the private Status setter invokes it, so
		/// changes made through BtnStatus don't raise the event.
		/// </summary>
		private System.EventHandler buttonStatusChanged;
		/// <summary>ボタンの描画状態の変更に伴って発生するイベント</summary>
		public event System.EventHandler ButtonStatusChanged
		{
			add
			{
				buttonStatusChanged += value;
			}
			remove
			{
				buttonStatusChanged -= value;
			}
		}

		/// <summary>
		/// One image per display state, read by GetCurrentImage. OnPaint casts the chosen image to
		/// Bitmap, so each one must be a Bitmap instance or painting throws.
		/// </summary>
		private Image imageNormal;
		private Image imageFocused;
		private Image imageMouseOver;
		private Image imageDisabled;

		/// <summary>
		/// Applied to the Graphics just before the text is drawn.
		/// </summary>
		private System.Drawing.Text.TextRenderingHint rendering;

		/// <summary>文字列描画時の境界を指定するRectangleオブジェクト</summary>
		private Rectangle textRegion;

		/// <summary>
		/// When true, the button keeps the Focused state after the mouse is released (see
		/// OnMouseUp).
		/// </summary>
		private bool isPressed;

		/// <summary>フォーカス時に矩形を描画するかどうか</summary>
		private bool	isDrawFocusRectangle;

		private System.ComponentModel.Container components = null;

		public BitmapButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Transparent-background support has to be switched on first, or the control rejects
			// setting BackColor to Transparent on the next line.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			// ボタンを白抜きの状態に設定
			FlatStyle = FlatStyle.Flat;
			FlatAppearance.BorderSize = 0;
			// With a transparent fore color, the text drawn in OnPaint stays invisible until
			// ForeColor is given another color.
			ForeColor = Color.Transparent;
			// Starts as the full control bounds; TextRegion can be reassigned afterwards to move
			// or shrink the text area.
			textRegion = new Rectangle(0,0,Size.Width,Size.Height);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Setting Enabled also moves the display state to Normal or Disable, which raises
		/// ButtonStatusChanged. This only happens when the property is set through a
		/// BitmapButton-typed reference, because it hides rather than overrides the base property.
		/// </summary>
		public new bool Enabled
		{
			set
			{
				base.Enabled = value;
				if(!value)
				{
					Status = ButtonStatus.Disable;
				}
				else
				{
					Status = ButtonStatus.Normal;
				}
			}
			get
			{
				return base.Enabled;
			}
		}

		// Imageプロパティを非表示に変更
		[Browsable(false)]
		public new Image Image 
		{
			get
			{
				return base.Image;
			}
			set
			{
				// 親クラスのメンバ変数に格納するのみ
				base.Image = value;
			}
		}

		// ImageListプロパティを非表示に変更
		[Browsable(false)]
		public new ImageList ImageList
		{
			get
			{
				return base.ImageList;
			}
			set
			{
				// 親クラスのメンバ変数に格納するのみ
				base.ImageList = value;
			}
		}

		// ImageIndexプロパティを非表示に変更
		[Browsable(false)]
		public new int ImageIndex
		{
			get
			{
				return base.ImageIndex;
			}
			set
			{
				// 親クラスのメンバ変数に格納するのみ
				base.ImageIndex = value;
			}
		}

		/// <summary>
		/// Private shadow of Size. A set from inside the class also resets TextRegion to the full
		/// new bounds, while code outside the class reaches the base Size.
		/// </summary>
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		new private Size Size
		{
			set
			{
				base.Size = value;
				// ボタンがリサイズされたら、描画領域も合わせてリサイズする
				TextRegion = new Rectangle(0,0,value.Width,value.Height);
			}
			get
			{
				return base.Size;
			}
		}

		#region New Properties
		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("プレスボタンの場合はtureを設定します")]
		public bool IsPressed
		{
			set
			{
				isPressed = value;
			}
			get
			{
				return isPressed;
			}
		}
	
		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("フォーカス時に矩形を描画するか設定します")]
		public bool IsDrawFocusRectangle
		{
			set
			{
				isDrawFocusRectangle = value;
			}
			get
			{
				return isDrawFocusRectangle;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("テキストのレンダリングを設定します")]
		public System.Drawing.Text.TextRenderingHint TextRendering
		{
			set
			{
				rendering = value;
			}
			get
			{
				return rendering;
			}
		}

		/// <summary>文字を描画するときの境界を示すRectangleオブジェクト</summary>
		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("テキストの有効領域を設定します")]
		public Rectangle TextRegion
		{
			set
			{
				textRegion = value;
			}
			get
			{
				return textRegion;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("通常時のイメージを設定します")]
		public Image ImageNormal
		{
			set
			{
				imageNormal = value;
			}
			get
			{
				return imageNormal;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("ボタンがマウスオーバーされたときのイメージを設定します")]
		public Image ImageMouseOver
		{
			set
			{
				imageMouseOver = value;
			}
			get
			{
				return imageMouseOver;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("ボタンがフォーカスされたときのイメージリストを設定します")]
		public Image ImageFocused
		{
			set
			{
				imageFocused = value;
			}
			get
			{
				return imageFocused;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("ボタンが無効のときのイメージリストを設定します")]
		public Image ImageDisabled
		{
			set
			{
				imageDisabled = value;
			}
			get
			{
				return imageDisabled;
			}
		}
		#endregion

		/// <summary>
		/// Route for state changes made by the mouse, focus and Enabled handlers. It stores the
		/// value, raises ButtonStatusChanged if anyone has subscribed, then invalidates so OnPaint
		/// draws the matching image.
		/// </summary>
		private ButtonStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
				if(buttonStatusChanged != null) 
				{
					buttonStatusChanged(this, new System.EventArgs());
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// ボタンの状態を取得・設定する
		/// </summary>
		public ButtonStatus BtnStatus
		{
			// Unlike Status, this setter stores the state and repaints without raising
			// ButtonStatusChanged.
			set
			{
				status = value;
				Invalidate();
			}
			get
			{
				return status;
			}
		}

		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint),
		Description("描画されたときに透明に表示される色です")]
		public Color TransparentColor
		{
			get
			{
				return transparentColor;
			}
			set
			{
				transparentColor = value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// 現在のステータスに対応した画像を設定する
			System.Drawing.Bitmap image = (System.Drawing.Bitmap)GetCurrentImage(Status);

			// 画像が指定されている場合は画像を描画する
			if(image != null)
			{
				if(TransparentColor != Color.Empty)
				{
					// MakeTransparent alters the stored bitmap itself, and it runs again on every
					// paint while a key color is set.
					image.MakeTransparent(TransparentColor);
				}
				// The bitmap is drawn at the client origin at its own size, not scaled to the
				// button.
				e.Graphics.DrawImage(image,0,0,image.Width,image.Height);
			}

			// 文字が入力されていれば、文字を描画する
			if(this.Text != System.String.Empty)
			{
				// The measured size is truncated to whole pixels before layout.
				SizeF size = e.Graphics.MeasureString(this.Text, this.Font);
				Point point = CalcTextTopLeft(this.TextAlign, TextRegion, 
					new Size((int)size.Width,(int)size.Height));
				using(Brush brush = new SolidBrush(this.ForeColor))
				{
					e.Graphics.TextRenderingHint = rendering;
					e.Graphics.DrawString(this.Text, this.Font, brush, point);
				}
			}
					
			// 自身がフォーカスされたらフォーカス矩形を描画する
			if(isDrawFocusRectangle && this.Focused)
			{
				Rectangle clientRect = ClientRectangle;
				// Inset by 3 pixels on each side so the dotted rectangle sits inside the button
				// edge.
				clientRect.Inflate(-3, -3);
				ControlPaint.DrawFocusRectangle(e.Graphics, clientRect);
			}		
			return;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// 通常時＋MouseOver時のみマウスボタンを押したときにイメージを変更する。他のイメージがロックされた状態に切り替える
			if((Status == ButtonStatus.Normal) ||
				(Status == ButtonStatus.MouseOver))
			{
				// Focused here is the pressed look. It is not tied to keyboard focus, since
				// OnGotFocus does nothing, and a button already in Disable or Focused keeps its
				// state.
				Status = ButtonStatus.Focused;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// With IsPressed true the button stays in the Focused state after the mouse is
			// released, until focus is lost or the state is set from outside.
			if((!IsPressed)&&(Enabled))
			{
				// The Enabled check keeps a disabled button in Disable after a click.
				Status = ButtonStatus.Normal;
			}
		}

		// MouseOver状態をフックする
		protected override void OnMouseEnter(System.EventArgs e)
		{
			base.OnMouseEnter(e);

			// クリックされていなければイメージを表示する
			if((Status == ButtonStatus.Normal))
			{
				// Only Normal turns into MouseOver, so a pressed (Focused) or disabled button
				// keeps its look while the pointer is over it.
				Status = ButtonStatus.MouseOver;
			}
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			base.OnMouseLeave(e);

			// イメージが変更されていなければ、通常表示に戻す
			if((Status == ButtonStatus.MouseOver))
			{
				// Only MouseOver is reverted, so a held Focused state survives the pointer
				// leaving.
				Status = ButtonStatus.Normal;
			}
		}

		/// <summary>
		/// The base handler is not called, so nothing happens while the pointer moves.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs mevent)
		{
			// MouseOverイベントのと起動を防止する
		}

		// フォーカスイベントのときは処理しない
		protected override void OnGotFocus(EventArgs e)
		{
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);

			// フォーカスを失ったら、自身の表示を通常表示に戻す
			if(Enabled)
			{
				// Releases a button held in Focused by IsPressed; a disabled button stays in
				// Disable.
				Status = ButtonStatus.Normal;
			}
		}

		/// <summary>
		/// 現在のステータスに対応するイメージを取得する
		/// 該当するものが設定されていない場合は通常表示のものを取得する
		/// </summary>
		/// <param name="status">ボタンの状態</param>
		protected virtual Image GetCurrentImage(ButtonStatus status)
		{
			// Starts from ImageNormal, so any state whose own image is null falls back to it. The
			// null checks in each case only keep that default.
			Image imageCur = ImageNormal;

			// ボタンのステータスにあわせてイメージリストを取得する
			switch(status)
			{
				case ButtonStatus.None:
					// イメージを消去
					imageCur = null;
					break;
				case ButtonStatus.Normal:
					if(ImageNormal != null)
					{
						imageCur = ImageNormal;
					}
					break;
				case ButtonStatus.Focused:
					if(ImageFocused != null)
					{
						imageCur = ImageFocused;
					}
					break;
				case ButtonStatus.MouseOver:
					if(ImageMouseOver != null)
					{
						imageCur = ImageMouseOver;
					}
					break;
				case ButtonStatus.Disable:
					if(ImageDisabled != null)
					{
						imageCur = ImageDisabled;
					}
					break;
				default:
					break;
			}
			return imageCur;
		}

		/// <summary>
		/// テキストを描画するときのレイアウトを作成する
		/// </summary>
		/// <param name="align">ボタンの寄せ方</param>
		/// <param name="rect">ボタンの描画矩形</param>
		/// <param name="size">テキストサイズ</param>
		/// <returns>描画時の先頭座標</returns>
		private Point CalcTextTopLeft(ContentAlignment align, Rectangle rect, Size size)
		{
			// Offsets are computed within rect and then shifted by its top-left corner. Example:
			// rect at (10,5) sized 100x40 with text 30x12 and MiddleCenter gives X=(100-30)/2=35
			// and Y=(40-12)/2=14, so the result is (45,19). Text larger than rect yields negative
			// offsets, and an unmatched alignment leaves (0,0) before the shift.
			Point point = new Point(0,0);
			// テキストのレイアウトを確定する
			switch(align)
			{
				case ContentAlignment.BottomCenter:
					point.X = (rect.Width - size.Width) / 2;
					point.Y = rect.Height - size.Height;
					break;
				case ContentAlignment.BottomLeft:
					point.X = 0;
					point.Y = rect.Height - size.Height;
					break;
				case ContentAlignment.BottomRight:
					point.X = rect.Width - size.Width;
					point.Y = rect.Height - size.Height;
					break;
				case ContentAlignment.MiddleCenter:
					point.X = (rect.Width - size.Width) / 2;
					point.Y = (rect.Height - size.Height) / 2;
					break;
				case ContentAlignment.MiddleLeft:
					point.X = 0;
					point.Y = (rect.Height - size.Height) / 2;
					break;
				case ContentAlignment.MiddleRight:
					point.X = rect.Width - size.Width;
					point.Y = (rect.Height - size.Height) / 2;
					break;
				case ContentAlignment.TopCenter:
					point.X = (rect.Width - size.Width) / 2;
					point.Y = 0;
					break;
				case ContentAlignment.TopLeft:
					point.X = 0;
					point.Y = 0;
					break;
				case ContentAlignment.TopRight:
					point.X = rect.Width - size.Width;
					point.Y = 0;
					break;
				default:
					break;
			}
			point.X += rect.Left;
			point.Y += rect.Top;
			return point;
		}
	}
}
