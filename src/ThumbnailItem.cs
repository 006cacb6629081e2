/*
 * A WinForms tile that shows one thumbnail image with a caption, a hidden check box, and icons for
 * image-verification and encryption state. Callers set the shared static ThumbColDispMode, then
 * call SetImageSize so the tile and its children are sized and placed for that mode, then fill in
 * the image, text and icon states through properties. OnPaint draws the tile itself in either a
 * single-column or a multi-column style and then draws the picture box and label onto the tile's
 * surface through ChildControlPaint. A click raises ThumbnailItemUpdate with a Select request and
 * repaints the parent so the other tiles redraw too.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using WeldaVia;

namespace WeldaVia
{
    public partial class ThumbnailItem : UserControl , CustomControl.IThumbnailItem
    {
	//################################
	// コンストラクタ
	private static int cnt = 1;
        public ThumbnailItem()
        {
            InitializeComponent();
	    iconType = IconType.NON;
        }

	//################################
	// function

	public Image Image
	{
	    get { return pictureBox1.Image; }
            set { pictureBox1.Image = value; }
	}

	/// <summary>
	/// Returns pictureBox1 itself, so a tooltip attached to it covers only the image area and not
	/// the whole tile.
	/// </summary>
	public Control ToolTipArea
	{
	    get { return pictureBox1; }
	}

	/// <summary>
	/// The file index is kept as checkBox1's Text, so it is a string and lives as long as the check
	/// box does.
	/// </summary>
	public string FileIndex
	{
	    get { return checkBox1.Text; }
            set { checkBox1.Text = value; }
	}

	public string LabelName
	{
	    get { return label1.Text; }
            set
            { label1.Text = value; }
	}

	public bool Check
	{
	    get { return checkBox1.Checked; }
            set { checkBox1.Checked = value; }
	}

	/// <summary>
	/// Stores flags only; nothing in this control reads iconType when painting.
	/// </summary>
	public IconType IconFlag
	{
	    get { return iconType; }
            set { iconType = value; }
	}

	/// <summary>
	/// Setting this only stores the flag; the tile shows the new state after the caller invalidates
	/// it, since both paint paths read selected for their colours.
	/// </summary>
	public bool Selected
	{
	    get { return selected; }
            set
            { selected = value; }
	}

	public bool ItemFocused
	{
	    get { return itemFocused; }
            set { itemFocused = value; }
	}

	/// <summary>
	/// The index is kept in checkBox1.TabIndex, so changing it also changes that check box's tab
	/// order.
	/// </summary>
	public int Index
	{
	    get { return checkBox1.TabIndex; }
            set { checkBox1.TabIndex = value; }
	}

	/// <summary>
	/// Searches only the direct children by Name and returns the first match, or null when none
	/// matches, including when name is null.
	/// </summary>
	public Control GetControl(string name)
	{
	    foreach(Control ctrl in this.Controls)
	    {
		if( ctrl.Name == name )
		{ return ctrl; }
	    }
	    return null;
	}

	private void label1_Click(object sender, EventArgs e)
	{

	}

	/// <summary>
	/// Each member is a separate bit, so values can be combined, for example RAW | PROTECTED gives
	/// 5; NON (0) means no flag is set.
	/// </summary>
	[Flags()]
	public enum IconType
	{
	    NON = 0,
	    RAW = 1,
	    RAW_JPEG = 1 << 1,
	    PROTECTED = 1 << 2,
	    MOVE = 1 << 3,
	    AEB = 1 << 4,
	    DOWNLOAD = 1 << 5,
	    WAV = 1 << 6
	}

	/// <summary>
	/// Static, so one mode is shared by every tile; after changing it, each tile needs SetImageSize
	/// again and a repaint, because the layout helpers and OnPaint read it directly.
	/// </summary>
	public static EnumThumbColDispMode ThumbColDispMode = EnumThumbColDispMode.kEnumThumbColDispMode_Single;
	/// <summary>
	/// Side length in pixels of the square image area, set only by SetImageSize; until then it is 0
	/// and the multi-mode sizes fall back to their fixed margins, for example 40 x 50 in Multi.
	/// </summary>
	private int m_imageSize;
	public enum EnumThumbColDispMode : uint
	{
	    kEnumThumbColDispMode_Single = 0,
	    kEnumThumbColDispMode_Multi,
	    kEnumThumbColDispMode_MultiMiddle,
	    kEnumThumbColDispMode_MultiLarge
	}

	public enum EnumVerifyIcon :uint
	{
		kVerifyIcon_None = 0,
		kVerifyIcon_HaveVerifyData,
		kVerifyIcon_VerifyOK,
		kVerifyIcon_VerifyNG,
		kVerifyIcon_VerifyOutside
	}
	/// <summary>
	/// Like Selected, the setter only stores the state; the verify icon and text change on the next
	/// paint.
	/// </summary>
	public EnumVerifyIcon VerifyIcon
	{
		get { return m_verifyIcon; }
		set { m_verifyIcon = value; }
	}
	private EnumVerifyIcon m_verifyIcon = EnumVerifyIcon.kVerifyIcon_None;


	public enum EnumEncryptoIcon : uint
	{
		kEncryptoIcon_None = 0,
		kEncryptoIcon_HaveEncData,
		kEncryptoIcon_DecryptoOK,
		kEncryptoIcon_DecryptoNG,
		kEncryptoIcon_DecryptoOutside
	}
	public EnumEncryptoIcon EncryptoIcon
	{
		get { return m_encryptoIcon; }
		set { m_encryptoIcon = value; }
	}
	private EnumEncryptoIcon m_encryptoIcon = EnumEncryptoIcon.kEncryptoIcon_None;

	/// <summary>
	/// Centres the image horizontally and puts it 24 pixels above the bottom edge, leaving room for
	/// the label. With a 156 x 164 tile and m_imageSize 100: X = (156 - 100) / 2 = 28, Y = 164 - 24
	/// - 100 = 40. Single mode returns Point.Empty, but SetImageSize only calls this in the multi
	/// modes.
	/// </summary>
	private Point PictureBoxLocation()
	{
	    Point loc = Point.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		loc = new Point( ( Size.Width - m_imageSize ) / 2, this.Size.Height - 24 - m_imageSize );
		break;

	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		loc = new Point( ( Size.Width - m_imageSize ) / 2, this.Size.Height - 24 - m_imageSize );
		break;
	    }
	    return loc;
	}

	/// <summary>
	/// Square image area of m_imageSize on each side in every multi mode; Single mode gives
	/// Size.Empty.
	/// </summary>
	private Size PictureBoxSize()
	{
	    Size size = Size.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		size = new Size( m_imageSize, m_imageSize );
		break;

	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		size = new Size( m_imageSize, m_imageSize );
		break;
	    }
	    return size;
	}

	/// <summary>
	/// Tile size is the image size plus a margin that grows with the mode. For m_imageSize 100:
	/// MultiLarge gives 156 x 164, MultiMiddle 146 x 156, Multi 140 x 150.
	/// </summary>
	private Size WholeSize()
	{
	    Size size = Size.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		size = new Size( m_imageSize + 56, m_imageSize + 64 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		size = new Size( m_imageSize + 46, m_imageSize + 56 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		size = new Size( m_imageSize + 40, m_imageSize + 50 );
		break;
	    }
	    return size;
	}

	/// <summary>
	/// Inset frame that OnPaintMultiColMode fills and shadows; for a 156 x 164 tile it is (3, 3,
	/// 146, 154), leaving a 7-pixel strip on the right and bottom.
	/// </summary>
	private Rectangle FrameRect()
	{
	    Rectangle rect = Rectangle.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		rect = new Rectangle( 3, 3 , Width - 10, Height - 10 );
		break;
	    }
	    return rect;
	}

	/// <summary>
	/// Puts the label one pixel below the image's bottom edge; with the image at Y 40 and 100 high,
	/// the label's Y is 40 - 1 + 100 + 2 = 141.
	/// </summary>
	private Point LabelLocation()
	{
	    Point loc = Point.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		loc = new Point( 5, pictureBox1.Location.Y - 1 + pictureBox1.Size.Height + 2 );
		break;
	    }
	    return loc;
	}
	/// <summary>
	/// Label spans the tile width less 14 pixels and takes its height from checkBox1, so it matches
	/// the check box row.
	/// </summary>
	private Size LabelSize()
	{
	    Size size = Size.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		size = new Size( this.Size.Width - 14, checkBox1.Size.Height );
		break;
	    }
	    return size;
	}

	private Point IconVeryLocation()
	{
	    Point loc = Point.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		loc = new Point( 4, 4 );
		break;
	    }
	    return loc;
	}
	/// <summary>
	/// The verification-result icon sits right of the data icon at (4, 4); its X grows with the
	/// mode: 20, 24 or 32.
	/// </summary>
	private Point IconVeryResultLocation()
	{
	    Point loc = Point.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		loc = new Point( 32, 4 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		loc = new Point( 24, 4 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		loc = new Point( 20, 4 );
		break;
	    }
	    return loc;
	}
	/// <summary>
	/// The encryption icon is placed from the right edge; in a 156-wide MultiLarge tile it sits at
	/// X = 156 - 42 = 114.
	/// </summary>
	private Point IconEncLocation()
	{
	    Point loc = Point.Empty;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		loc = new Point( this.Width - 42, 4 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		loc = new Point( this.Width - 34, 4 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		loc = new Point( this.Width - 30, 4 );
		break;
	    }
	    return loc;
	}
	/// <summary>
	/// Each Bmp helper returns a new bitmap sized for the current multi mode, or null in Single
	/// mode; the caller disposes it after drawing.
	/// </summary>
	private Bitmap BmpVeryWithData()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_VERIDATA32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_VERIDATA24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_VERIDATA20 );
		break;
	    }
	    return bmp;
	}
	private Bitmap BmpVeryOK()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OK32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OK24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OK20 );
		break;
	    }
	    return bmp;
	}
	private Bitmap BmpVeryNG()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_NG32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_NG24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_NG20 );
		break;
	    }
	    return bmp;
	}
	private Bitmap BmpVeryOutSide()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OUTSIDE32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OUTSIDE24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_VERIFY_OUTSIDE20 );
		break;
	    }
	    return bmp;
	}
	private Bitmap BmpEnc()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_ENC32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_ENC24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_WITH_ENC20 );
		break;
	    }
	    return bmp;
	}
	private Bitmap BmpDecOK()
	{
	    Bitmap bmp = null;
	    switch(ThumbColDispMode)
	    {
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_DEC_OK32 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_MultiMiddle:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_DEC_OK24 );
		break;
	    case EnumThumbColDispMode.kEnumThumbColDispMode_Multi:
		bmp = new Bitmap( Properties.Resources.EU_OSK_G_DEC_OK20 );
		break;
	    }
	    return bmp;
	}
	
        //################################################
        // イベント

        public event CustomControl.ThumbnailItemUpdateEventHandler ThumbnailItemUpdate;

        /// <summary>
        /// イメージサイズの設定
        /// </summary>
        /// <param name="size"></param>
        public void SetImageSize(System.Drawing.Size viewSize, int size)
        {
	    // Stored first because WholeSize, PictureBoxSize and PictureBoxLocation all read
	    // m_imageSize.
	    m_imageSize = size;
	    label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
	    if( ThumbColDispMode == EnumThumbColDispMode.kEnumThumbColDispMode_Single)
	    {
		// Single mode fills the view width less 20 pixels and is as tall as the image plus 6; with
		// viewSize.Width 600 and size 80 the tile is 580 x 86.
		this.Size = new System.Drawing.Size( viewSize.Width - 4 - 16 , size + 6 );
		//一時表示位置
		pictureBox1.Size = new System.Drawing.Size(50, 50);
		pictureBox1.Location = new System.Drawing.Point(28, 10);
		// The check box and label go two pixels below the 50 x 50 image, at Y = 10 + 50 + 2 = 62.
		checkBox1.Location = new System.Drawing.Point(10, pictureBox1.Location.Y + pictureBox1.Size.Height + 2);
		label1.Location = new System.Drawing.Point(10, checkBox1.Location.Y);
		label1.Size = new System.Drawing.Size(size + 6, checkBox1.Size.Height);
	    }
	    else
	    {
		// The tile size must be set before the image location, because PictureBoxLocation reads
		// this.Size, and the image must be placed before the label, because LabelLocation reads
		// pictureBox1's location and size.
		this.Size = WholeSize();
		pictureBox1.Size = PictureBoxSize();
		pictureBox1.Location = PictureBoxLocation();
		label1.Location = LabelLocation();
		label1.Size = LabelSize();
	    }
        }

        /// <summary>
        /// Does nothing unless something subscribes to ThumbnailItemUpdate; then it raises a Select
        /// update with index 0 and the original sender.
        /// </summary>
        private void ThumbnailItem_Click(object sender, EventArgs e)
        {
            if (this.ThumbnailItemUpdate != null)
            {
                // When the click came from the picture box, focus moves to this tile before the
                // update is raised.
                if (sender == this.pictureBox1)
                {
                    this.Select();
                }

                CustomControl.ThumbnailItemUpdateArgs args = new CustomControl.ThumbnailItemUpdateArgs(0, CustomControl.ThumbnailItemUpdateArgs.UpdateType.Select, sender);
                this.ThumbnailItemUpdate(this, args);

                // Repainting the parent and all its children lets the previously selected tile
                // redraw in its unselected colours.
                if (this.Parent != null)
                {
                    this.Parent.Invalidate(true);
		}
	    }
	}
	
	private void ThumbnailItem_Paint(object sender, PaintEventArgs e)
	{
	}

	/// <summary>
	/// Drives both the size and style of the status text in single-column mode: 8-point regular for
	/// these languages, otherwise 9-point bold.
	/// </summary>
	private bool IsNeedSmallFont()
	{
            bool ret = false;
            // フランス語、ドイツ語
            // Any regional culture of these languages counts, such as fr-FR or de-DE.
            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "fr" || Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de") 
            {
                ret = true;
            }
            return ret;
        }

	/// <summary>
	/// Draws a wide single-column row: background and focus border, a grey box with a shadow behind
	/// the thumbnail, two vertical separators, and a verification column and an encryption column,
	/// each with a heading and a status line.
	/// </summary>
	private void OnPaintSingleColMode(PaintEventArgs pe)
	{
	    base.OnPaint( pe );
	    Rectangle rect;
	    // The row background is light blue when selected and white otherwise, covering from (3, 3)
	    // to the tile's bottom-right corner.
	    using ( Brush br = new SolidBrush( selected ? Color.FromArgb( 210, 230, 255 ) : Color.FromArgb( 255, 255, 255 ) ) )
	    {
		rect = new Rectangle( 3, 3, this.Width - 3, this.Height - 3 );
		pe.Graphics.FillRectangle( br, rect );

	    	if( ItemFocused )
	    	{
		    using( Pen pen = new Pen( Color.FromArgb( 80, 125, 185 ) ) )
		    {
		        Rectangle rectPen = new Rectangle( rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
		        pen.Width = 2;
		        pe.Graphics.DrawRectangle( pen, rectPen );
		    }
		}
	    }

	    using ( Brush br = new SolidBrush( selected ? Color.FromArgb( 190, 210, 235 ) : Color.FromArgb( 221, 221,221 ) ) )
	    {
		// Fixed 90 x 70 box at (8, 8) that the 50 x 50 picture box placed at (28, 10) by
		// SetImageSize sits on.
		rect = new Rectangle( 8, 8, 90, 70 );
		pe.Graphics.FillRectangle( br, rect );
		CustomControl.ThumbnailItemHelper.DrawShadow( pe, rect );
	    }

	    using ( Brush br = new SolidBrush( Color.FromArgb( 221, 221, 221 ) ) )
	    {
		// Two thin separators: one fixed at X 108, one at half the width plus 54, which divides
		// the verification column from the encryption column.
		rect = new Rectangle( 108, 6, 2, 75 );
		pe.Graphics.FillRectangle( br, rect );
	    }

	    using ( Brush br = new SolidBrush( Color.FromArgb( 221, 221, 221 ) ) )
	    {
		rect = new Rectangle( Width / 2 + 54, 6, 2, 75 );
		pe.Graphics.FillRectangle( br, rect );
	    }

            // IsNeedSmallFont is checked twice here, once for the size and once for the style of
            // the status text font sfont; headings always use font at 9-point bold.
            int fontsize = 9;
            if (IsNeedSmallFont())
            {
                fontsize = 8;
            }

            FontStyle style = FontStyle.Bold;
            if (IsNeedSmallFont())
            {
                style = FontStyle.Regular;
            }

	    using( StringFormat sf = new StringFormat() )
	    {
		using( Font font = new Font( Strings.LocalizeString.String_Font_ThumbnailCampus, 9, FontStyle.Bold ) )
		using( Font sfont = new Font( Strings.LocalizeString.String_Font_ThumbnailCampus, fontsize, style ) )
		{
		    // A font equal to the current one is not taken by the control and is freed here.
		    Font tileFont = new Font( Strings.LocalizeString.String_Font_ThumbnailCampus, 8, FontStyle.Regular );
		    if( this.Font.Equals( tileFont ) ) tileFont.Dispose(); else this.Font = tileFont;
		    pe.Graphics.DrawString( Strings.LocalizeString.String_OriginalImageVerifyResult+":", font, Brushes.Black, new Point( 145, 10 ), sf );
		    pe.Graphics.DrawString( Strings.LocalizeString.String_ImageEncStatus+":", font, Brushes.Black, new Point( this.Width / 2 + 70 + 19, 10 ), sf );

		    // Icons and status texts are drawn only once an image has been set; without one, only
		    // the background, separators and headings appear.
		    if( pictureBox1.Image != null )
                    {
			Color color;
			// The colour keyed out of each icon follows the same selected flag that picks which
			// bitmap variant is loaded, so each bitmap is paired with its own key colour.
			color = selected ? Color.FromArgb( 204, 204, 204 ) : Color.FromArgb( 255, 255, 255 );

			int x = 115;
			int y = 4;

			Bitmap bmp = null;
			switch( m_verifyIcon )
			{
			case EnumVerifyIcon.kVerifyIcon_HaveVerifyData:
			case EnumVerifyIcon.kVerifyIcon_VerifyOK:
			case EnumVerifyIcon.kVerifyIcon_VerifyNG:
			case EnumVerifyIcon.kVerifyIcon_VerifyOutside:
			    // Any verification state except None shows the data icon at (115, 4); the result
			    // icon goes 24 pixels lower, at (115, 28).
			    bmp = new Bitmap( selected ? Properties.Resources.EU_OSK_G_WITH_VERIDATA20 : Properties.Resources.EU_OSK_W_WITH_VERIDATA20 );
			    break;
			case EnumVerifyIcon.kVerifyIcon_None:
			    break;
			}
			if( bmp != null )
			{
			    bmp.MakeTransparent( color );
			    pe.Graphics.DrawImage( bmp, new Point( x, y ) );
			    bmp.Dispose();
			}

			y += 24;
			// 画像検証OK、NG、Outside
			Bitmap bmpResult = null;
			switch( m_verifyIcon )
			{
			case EnumVerifyIcon.kVerifyIcon_VerifyOK:
			    bmpResult = new Bitmap( selected ? Properties.Resources.EU_OSK_G_VERIFY_OK20 : Properties.Resources.EU_OSK_W_VERIFY_OK20 );
			    // Each verification state has one status text at (155, 33); only OK, NG and
			    // Outside also get a result icon, in green, red or grey text respectively.
			    pe.Graphics.DrawString( Strings.LocalizeString.String_VerifyResultOK, sfont, Brushes.Green, new Point( 155, 33 ), sf );
			    break;
			case EnumVerifyIcon.kVerifyIcon_VerifyNG:
			    bmpResult = new Bitmap( selected ? Properties.Resources.EU_OSK_G_VERIFY_NG20 : Properties.Resources.EU_OSK_W_VERIFY_NG20 );
			    pe.Graphics.DrawString( Strings.LocalizeString.String_VerifyResultNG, sfont, Brushes.Red, new Point( 155, 33 ), sf );
			    break;
			case EnumVerifyIcon.kVerifyIcon_VerifyOutside:
			    bmpResult = new Bitmap( selected ? Properties.Resources.EU_OSK_G_VERIFY_OUTSIDE20 : Properties.Resources.EU_OSK_W_VERIFY_OUTSIDE20 );
			    pe.Graphics.DrawString( Strings.LocalizeString.String_VerifyResultOutSide, sfont, Brushes.Gray, new Point( 155, 33 ), sf );
			    break;
			case EnumVerifyIcon.kVerifyIcon_HaveVerifyData:
			    pe.Graphics.DrawString( Strings.LocalizeString.String_VerifyResultNO, sfont, Brushes.Black, new Point( 155, 33 ), sf );
                break;
			case EnumVerifyIcon.kVerifyIcon_None:
			    pe.Graphics.DrawString( Strings.LocalizeString.String_VerifyHaveNoVerificationData, sfont, Brushes.Gray, new Point( 155, 33 ), sf );
			    break;
			}
			if( bmpResult != null )
			{
			    bmpResult.MakeTransparent( color );
			    pe.Graphics.DrawImage( bmpResult, new Point( x, y ) );
			    bmpResult.Dispose();
			}

			// The encryption icon starts 61 pixels right of the tile's centre, and its text 123
			// pixels right of it; HaveEncData, DecryptoNG and DecryptoOutside all show the same
			// icon and the same text.
			x = Width / 2 + 42 + 19;
			y = 4;

			Bitmap bmpEnc = null;
			switch( m_encryptoIcon )
			{
			case EnumEncryptoIcon.kEncryptoIcon_HaveEncData:
			case EnumEncryptoIcon.kEncryptoIcon_DecryptoNG:
			case EnumEncryptoIcon.kEncryptoIcon_DecryptoOutside:
			    bmpEnc = new Bitmap( selected ? Properties.Resources.EU_OSK_G_WITH_ENC20 : Properties.Resources.EU_OSK_W_WITH_ENC20 );
                pe.Graphics.DrawString( Strings.LocalizeString.String_EncStatus_Encrypted, sfont, Brushes.Black, new Point( Width / 2 + 70 + 19 + 10 + 5, 33 ), sf );
			    break;
			case EnumEncryptoIcon.kEncryptoIcon_DecryptoOK:
			    bmpEnc = new Bitmap( selected ? Properties.Resources.EU_OSK_G_DEC_OK20 : Properties.Resources.EU_OSK_W_DEC_OK20 );
			    pe.Graphics.DrawString( Strings.LocalizeString.String_EncStatus_CanDecrypto, sfont, Brushes.Green, new Point( Width / 2 + 70 + 19 + 10 + 5, 33 ), sf );
			    break;
			case EnumEncryptoIcon.kEncryptoIcon_None:
			    pe.Graphics.DrawString( Strings.LocalizeString.String_EncStatus_NotEncrypted, sfont, Brushes.Gray, new Point( Width / 2 + 70 + 19 + 10 + 5, 33 ), sf );
			    break;
			}
			if( bmpEnc != null )
			{
			    bmpEnc.MakeTransparent( color );
			    pe.Graphics.DrawImage( bmpEnc, new Point( x, y ) );
			    bmpEnc.Dispose();
			}
		    }
		}
	    }
	}

	/// <summary>
	/// Draws the multi-column tile: a filled, shadowed frame with an optional focus border, then
	/// verification and encryption icons sized for the current mode, only when an image is set.
	/// </summary>
	private void OnPaintMultiColMode(PaintEventArgs pe)
	{
	    base.OnPaint( pe );
	    Rectangle rect;
	    using( Brush br = new SolidBrush( selected ? Color.FromArgb( 190, 210, 235 ) : Color.FromArgb( 204, 204, 204 ) ) )
	    {
		rect = FrameRect();
		pe.Graphics.FillRectangle( br, rect );
		CustomControl.ThumbnailItemHelper.DrawShadow( pe, rect );

	    	if( ItemFocused )
	    	{
		    using( Pen pen = new Pen( Color.FromArgb( 80, 125, 185 ) ) )
		    {
		        Rectangle rectPen = new Rectangle( rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
		        pen.Width = 2;
		        pe.Graphics.DrawRectangle( pen, rectPen );
		    }
		}
	    }

	    // Keeps the tile's Font at 9-point regular; label1 has no Font of its own, so it takes the
	    // tile's Font and ChildControlPaint draws it with that size.
	    Font tileFont = new Font( Strings.LocalizeString.String_Font_ThumbnailCampus, 9.0f, FontStyle.Regular );
	    if( this.Font.Equals( tileFont ) ) tileFont.Dispose(); else this.Font = tileFont;
	    if( pictureBox1.Image != null )
	    {
		Color color;
		// In this mode the same grey is always keyed out of the icons, regardless of selection.
		color = Color.FromArgb( 204, 204, 204);

		Bitmap bmpVery = null;
		switch( m_verifyIcon )
		{
		case EnumVerifyIcon.kVerifyIcon_HaveVerifyData:
		case EnumVerifyIcon.kVerifyIcon_VerifyOK:
		case EnumVerifyIcon.kVerifyIcon_VerifyNG:
		case EnumVerifyIcon.kVerifyIcon_VerifyOutside:
		    // Any non-None verification state shows the data icon; OK, NG and Outside add a result
		    // icon beside it, while HaveVerifyData shows the data icon alone.
		    bmpVery = BmpVeryWithData();
		    break;
		case EnumVerifyIcon.kVerifyIcon_None:
		    break;
		}
		if( bmpVery != null )
		{
		    bmpVery.MakeTransparent( color );
		    pe.Graphics.DrawImage( bmpVery, IconVeryLocation() );
		    bmpVery.Dispose();
		}

		Bitmap bmpResult = null;
		switch( m_verifyIcon )
		{
		case EnumVerifyIcon.kVerifyIcon_VerifyOK:
		    bmpResult = BmpVeryOK();
		    break;
		case EnumVerifyIcon.kVerifyIcon_VerifyNG:
		    bmpResult = BmpVeryNG();
		    break;
		case EnumVerifyIcon.kVerifyIcon_VerifyOutside:
		    bmpResult = BmpVeryOutSide();
		    break;
		case EnumVerifyIcon.kVerifyIcon_None:
		case EnumVerifyIcon.kVerifyIcon_HaveVerifyData:
			break;
		}
		if( bmpResult != null )
		{
		    bmpResult.MakeTransparent( color );
		    pe.Graphics.DrawImage( bmpResult, IconVeryResultLocation() );
		    bmpResult.Dispose();
		}

		Bitmap bmpEnc = null;
		switch( m_encryptoIcon )
		{
		case EnumEncryptoIcon.kEncryptoIcon_HaveEncData:
		case EnumEncryptoIcon.kEncryptoIcon_DecryptoNG:
		case EnumEncryptoIcon.kEncryptoIcon_DecryptoOutside:
		    bmpEnc = BmpEnc();
		    break;
		case EnumEncryptoIcon.kEncryptoIcon_DecryptoOK:
		    bmpEnc = BmpDecOK();
		    break;
		case EnumEncryptoIcon.kEncryptoIcon_None:
		    break;
		}
		if( bmpEnc != null )
		{
		    bmpEnc.MakeTransparent( color );
		    pe.Graphics.DrawImage( bmpEnc, IconEncLocation() );
		    bmpEnc.Dispose();
		}
	    }
	}

	/// <summary>
	/// Clears the designer placeholder text "label1" (case-insensitive) before drawing, so a tile
	/// that was never named shows no caption.
	/// </summary>
	protected override void OnPaint(PaintEventArgs pe)
	{
	    if( string.Compare( label1.Text, "label1", true ) == 0 )
	    {
		label1.Text = "";
	    }

	    if( ThumbColDispMode == EnumThumbColDispMode.kEnumThumbColDispMode_Single )
	    {
		OnPaintSingleColMode( pe );
	    }
	    else
	    {
		OnPaintMultiColMode( pe );
	    }
	    // The picture box and label are drawn onto the tile here after the background; checkBox1
	    // is not drawn by this method.
	    ChildControlPaint( pictureBox1, pe );
	    ChildControlPaint( label1, pe );
	}

        /// <summary>
        /// Toggles any child whose exact type is CheckBox and whose bounds contain the point, so
        /// e.Location must be in this tile's client coordinates.
        /// </summary>
        public void OnClicked(MouseEventArgs e)
        {
	    foreach( Control ctrl in this.Controls )
	    {
		if (ctrl.GetType() == typeof(CheckBox))
		{
		    if (ctrl.Bounds.Contains(e.Location))
		    {
			((CheckBox)ctrl).Checked = !((CheckBox)ctrl).Checked;
		    }
		}
	    }
	}

	/// <summary>
	/// Draws a child into an offscreen bitmap of its own size and then copies that onto the tile at
	/// the child's location, so the child appears over the tile's own painting. The child must have
	/// a non-zero width and height, because the Bitmap constructor rejects zero.
	/// </summary>
	protected void ChildControlPaint(Control ctrl, PaintEventArgs pe)
	{
	    Size size = ctrl.Size;
	    // A new bitmap starts with every pixel transparent, so a child with a Transparent back
	    // colour, such as pictureBox1, shows the tile's background through it.
	    Bitmap bitmap = new Bitmap(size.Width, ctrl.Size.Height);
            Graphics g = Graphics.FromImage(bitmap);
	    using( PaintEventArgs pea = new PaintEventArgs(g, ctrl.ClientRectangle) )
	    {
		// 親コントロールとは色が違う場合、土台を描画
		if( ctrl.BackColor != Color.Transparent )
		{
		    using( SolidBrush sb = new SolidBrush(ctrl.BackColor))
		    {
		        g.FillRectangle(sb, ctrl.ClientRectangle);
		        // For an opaque child, the solid fill is drawn first and then the child's own
		        // background painting on top of it.
		        InvokePaintBackground(ctrl, pea);
		    }
		}

		if( ctrl is Label )
		{
		    // Labelの場合は文字位置がずれないように、AutoSize = trueで文字揃って描画
		    SizeF font_size = g.MeasureString( ctrl.Text, ctrl.Font );
		    // Labels are drawn by hand: the text is measured and placed by its TextAlign, rather
		    // than left to the label's own painting.
		    Point pos = CalcTextTopLeft( ((Label)ctrl).TextAlign, ctrl.ClientRectangle, new Size( (int)font_size.Width, (int)font_size.Height ) );
		    using( SolidBrush fore = new SolidBrush( ctrl.ForeColor ) )
		    {
		        g.DrawString( ctrl.Text, ctrl.Font, fore, pos );
		    }
		}
		else
		{
		    InvokePaint(ctrl,pea);
		}
		// Copies the bitmap onto the tile while pea is still open; the graphics and bitmap are
		// disposed only after this.
		pe.Graphics.DrawImage(bitmap, ctrl.Location);
	    }
            g.Dispose();
            bitmap.Dispose();
	}
	/// <summary>
	/// Returns the top-left point for text of the given size inside rect. For a 142 x 14 rectangle
	/// and 60 x 12 text, MiddleCenter gives (41, 1) and MiddleLeft gives (0, 1); text larger than
	/// rect gives negative offsets, so it starts before the left or top edge.
	/// </summary>
	private Point CalcTextTopLeft(ContentAlignment align, Rectangle rect, Size size)
	{
	    Point pt = new Point();
	    switch(align)
	    {
		case ContentAlignment.BottomCenter:
		    pt.X = ( rect.Width - size.Width ) / 2;
		    pt.Y = ( rect.Height - size.Height );
		    break;
		case ContentAlignment.BottomLeft:
		    pt.X = 0;
		    pt.Y = ( rect.Height - size.Height );
		    break;
		case ContentAlignment.BottomRight:
		    pt.X = ( rect.Width - size.Width );
		    pt.Y = ( rect.Height - size.Height );
		    break;
		case ContentAlignment.MiddleCenter:
		    pt.X = ( rect.Width - size.Width ) / 2;
		    pt.Y = ( rect.Height - size.Height ) / 2;
		    break;
		case ContentAlignment.MiddleLeft:
		    pt.X = 0;
		    pt.Y = ( rect.Height - size.Height ) / 2;
		    break;
		case ContentAlignment.MiddleRight:
		    pt.X = (rect.Width - size.Width);
		    pt.Y = (rect.Height - size.Height) / 2;
		    break;
		case ContentAlignment.TopCenter:
		    pt.X = (rect.Width - size.Width) / 2;
		    pt.Y = 0;
		    break;
		case ContentAlignment.TopLeft:
		    pt.X = 0;
		    pt.Y = 0;
		    break;
		case ContentAlignment.TopRight:
		    pt.X = (rect.Width - size.Width);
		    pt.Y = 0;
		    break;
	    }
	    // The offsets above are relative, so the rectangle's origin is added at the end.
	    pt.X += rect.Left;
	    pt.Y += rect.Top;
	    return pt;
	}
	private void pictureBox1_Click()
	{
	}

	/// <summary>
	/// This parameterless overload clears the caption when called; the Load event is wired to the
	/// two-argument overload below.
	/// </summary>
	private void ThumbnailItem_Load()
	{
	    label1.Text = "";
	}

        /// <summary>
        /// Both focus handlers read Parent without a null check, so they must only run while the
        /// tile sits in a parent; they repaint it and all its children.
        /// </summary>
        protected void gotFocus(object sender, EventArgs e)
        {
	    this.Parent.Invalidate(true);
	}
        protected void lostFocus(object sender, EventArgs e)
        {
	    this.Parent.Invalidate(true);
	}

	private void ThumbnailItem_Load(object sender, EventArgs e)
	{
	}

	private void ThumbnailItem_DoubleClick(object sender, EventArgs e)
	{
	}

	private bool selected = false;
	private bool itemFocused = false;

	private IconType iconType = IconType.NON;

	//####################################################
	// IThumbnailItemインタフェース
	//### property
	Point CustomControl.IThumbnailItem.Location
	{ 
	    // Explicit interface members that pass straight through to the control's own Location and
	    // Size.
	    get { return base.Location; }
	    set { base.Location = value; } 
	}
	Size CustomControl.IThumbnailItem.Size
	{ 
	    get { return base.Size; }
	    set { base.Size = value; } 
	}

    }
}
