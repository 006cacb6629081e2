/*
 * Drives the main window: a virtual thumbnail list, a details box, card status, and the commands
 * that act on the shared MainController. The controller's Index is a single cursor for the current
 * image, so list and detail code sets it before reading image properties and, when only peeking,
 * restores it afterwards. File adding, verification, decryption and device checks are queued on a
 * TaskRunner whose completion events refresh the list, status line or verify progress dialog. Card
 * connection events, login and logout call UpdateCardCommands so the status text and enabled
 * commands follow the card state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeldaVia.Strings;

namespace WeldaVia
{
	/// <summary>
	/// メインウインドウ：サムネイル一覧、詳細、ステータス、ボタンとメニュー
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private CustomControl.ThumbnailView thumbnailView1;
		private System.Windows.Forms.TextBox textDetails;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.FlowLayoutPanel panelButtons;
		private BitmapButton buttonAdd;
		private BitmapButton buttonVerify;
		private BitmapButton buttonLogin;
		private BitmapButton buttonSave;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuAdd;
		private System.Windows.Forms.ToolStripMenuItem menuRemove;
		private System.Windows.Forms.ToolStripMenuItem menuSave;
		private System.Windows.Forms.ToolStripMenuItem menuExit;
		private System.Windows.Forms.ToolStripMenuItem menuView;
		private System.Windows.Forms.ToolStripMenuItem menuFilter;
		private System.Windows.Forms.ToolStripMenuItem menuSortOpen;
		private System.Windows.Forms.ToolStripMenuItem menuSortName;
		private System.Windows.Forms.ToolStripMenuItem menuTile;
		private System.Windows.Forms.ToolStripMenuItem menuCard;
		private System.Windows.Forms.ToolStripMenuItem menuVerify;
		private System.Windows.Forms.ToolStripMenuItem menuLogin;
		private System.Windows.Forms.ToolStripMenuItem menuLogout;
		private System.Windows.Forms.ToolStripMenuItem menuChangePW;
		private System.Windows.Forms.ToolStripMenuItem menuBackup;
		private System.Windows.Forms.ToolStripMenuItem menuCardInfo;
		private System.Windows.Forms.Timer timerDeviceCheck;

		/// <summary>
		/// Singleton whose Index selects the image that FullPath, Image, Select, HasEncData and
		/// similar properties refer to.
		/// </summary>
		private MainController m_mainController;
		private EDSSecCardDevice m_cardDevice;
		private TaskRunner m_taskRunner;
		/// <summary>
		/// One entry per open preview window; each entry removes itself when its window closes, so
		/// the list holds only open previews.
		/// </summary>
		private List<PreviewData> m_previews = new List<PreviewData>();
		/// <summary>
		/// Start of a Shift-click range; plain selection and the space key move it, while Shift
		/// selection leaves it, so repeated Shift-clicks extend from the same item.
		/// </summary>
		private int m_anchorIndex;
		/// <summary>
		/// Set only while menuVerify_Click has the verify dialog up and null otherwise; task and
		/// SDK callbacks check for null before using it.
		/// </summary>
		private ProgressForm m_verifyProgress;
		/// <summary>
		/// Set by the dialog's cancel event and read by the SDK progress callback, which then
		/// returns false to stop the running verification.
		/// </summary>
		private bool m_verifyCanceled;

		public MainForm()
		{
			InitializeComponent();

			m_mainController = MainController.Instance;
			m_cardDevice = EDSSecCardDevice.Instance;
			// Both card handlers are removed in MainForm_FormClosed; new delegates to the same
			// instance method compare equal, so that removal matches these subscriptions.
			m_cardDevice.deviceConnectStateChanged += new EventHandler(cardDevice_deviceConnectStateChanged);
			m_cardDevice.currentVerifyProgressCallBack += new DllCallBackEventHandler(cardDevice_currentVerifyProgressCallBack);

			m_taskRunner = new TaskRunner(this);
			m_taskRunner.TaskCompleted += new EventHandler<ProcessCallbackEventArgs>(taskRunner_TaskCompleted);
			m_taskRunner.TaskError += new EventHandler<ErrorArgs>(taskRunner_TaskError);

			// The view asks this delegate for every item control, so the items it passes to
			// thumbnailView1_RetrieveItem are ThumbnailItem instances.
			thumbnailView1.createItem = new CustomControl.CreateThumbnailItem(CreateItem);

			// 表示モードのメニュー
			string[] filters = { "All images", "Not tampered", "Tampered", "Outside the card's keys", "Not yet verified", "Encrypted", "Can be decrypted" };
			// Each entry's position becomes its EnumImgViewMode through the Tag cast, so the
			// strings must stay in enum order; the first entry starts checked.
			for (int i = 0; i < filters.Length; i++)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(filters[i], null, new EventHandler(menuFilterItem_Click));
				item.Tag = (MainController.EnumImgViewMode)i;
				item.Checked = (i == 0);
				menuFilter.DropDownItems.Add(item);
			}
			string[] tiles = { "List", "Small tiles", "Medium tiles", "Large tiles" };
			// Same position-to-enum mapping for tile modes; menuTileItem_Click also indexes its
			// size table by this value, so this order, the enum and that table must line up.
			for (int i = 0; i < tiles.Length; i++)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(tiles[i], null, new EventHandler(menuTileItem_Click));
				item.Tag = (ThumbnailItem.EnumThumbColDispMode)i;
				item.Checked = (i == 0);
				menuTile.DropDownItems.Add(item);
			}
			// All four toolbar buttons share the same normal, hover and disabled bitmaps and a
			// 110x28 text area matching their size.
			foreach (BitmapButton button in new BitmapButton[] { buttonAdd, buttonVerify, buttonLogin, buttonSave })
			{
				button.ImageNormal = Properties.Resources.EU_OSK_BTN_N;
				button.ImageMouseOver = Properties.Resources.EU_OSK_BTN_C;
				button.ImageDisabled = Properties.Resources.EU_OSK_BTN_D;
				button.TextRegion = new Rectangle(0, 0, 110, 28);
			}
			// Sets the status text and enabled commands for the card state found at start, before
			// any connection event arrives.
			UpdateCardCommands();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.thumbnailView1 = new CustomControl.ThumbnailView();
			this.textDetails = new System.Windows.Forms.TextBox();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.panelButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonAdd = new BitmapButton();
			this.buttonVerify = new BitmapButton();
			this.buttonLogin = new BitmapButton();
			this.buttonSave = new BitmapButton();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSave = new System.Windows.Forms.ToolStripMenuItem();
			this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuView = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSortOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSortName = new System.Windows.Forms.ToolStripMenuItem();
			this.menuTile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCard = new System.Windows.Forms.ToolStripMenuItem();
			this.menuVerify = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLogin = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLogout = new System.Windows.Forms.ToolStripMenuItem();
			this.menuChangePW = new System.Windows.Forms.ToolStripMenuItem();
			this.menuBackup = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCardInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.timerDeviceCheck = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// thumbnailView1
			// 
			this.thumbnailView1.BackColor = System.Drawing.Color.White;
			this.thumbnailView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.thumbnailView1.Name = "thumbnailView1";
			this.thumbnailView1.ThumbnailImageSize = 80;
			this.thumbnailView1.RetrieveItem += new CustomControl.ThumbnailView.RetrieveItemEventHandler(this.thumbnailView1_RetrieveItem);
			this.thumbnailView1.ItemUpdate += new CustomControl.ThumbnailItemUpdateEventHandler(this.thumbnailView1_ItemUpdate);
			// 
			// textDetails
			// 
			this.textDetails.Dock = System.Windows.Forms.DockStyle.Right;
			this.textDetails.Multiline = true;
			this.textDetails.Name = "textDetails";
			this.textDetails.ReadOnly = true;
			this.textDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textDetails.Size = new System.Drawing.Size(300, 400);
			this.textDetails.TabStop = false;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusLabel });
			this.statusStrip1.Name = "statusStrip1";
			this.statusLabel.Name = "statusLabel";
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonAdd);
			this.panelButtons.Controls.Add(this.buttonVerify);
			this.panelButtons.Controls.Add(this.buttonLogin);
			this.panelButtons.Controls.Add(this.buttonSave);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(900, 36);
			// 
			// buttonAdd
			// 
			this.buttonAdd.ForeColor = System.Drawing.Color.Black;
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(110, 28);
			this.buttonAdd.Text = "Add images";
			this.buttonAdd.Click += new System.EventHandler(this.menuAdd_Click);
			// 
			// buttonVerify
			// 
			this.buttonVerify.ForeColor = System.Drawing.Color.Black;
			this.buttonVerify.Name = "buttonVerify";
			this.buttonVerify.Size = new System.Drawing.Size(110, 28);
			this.buttonVerify.Text = "Verify";
			this.buttonVerify.Click += new System.EventHandler(this.menuVerify_Click);
			// 
			// buttonLogin
			// 
			this.buttonLogin.ForeColor = System.Drawing.Color.Black;
			this.buttonLogin.Name = "buttonLogin";
			this.buttonLogin.Size = new System.Drawing.Size(110, 28);
			this.buttonLogin.Text = "Log in";
			this.buttonLogin.Click += new System.EventHandler(this.menuLogin_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.ForeColor = System.Drawing.Color.Black;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(110, 28);
			this.buttonSave.Text = "Save decrypted";
			this.buttonSave.Click += new System.EventHandler(this.menuSave_Click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFile, this.menuView, this.menuCard });
			this.menuStrip1.Name = "menuStrip1";
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuAdd, this.menuRemove, this.menuSave, this.menuExit });
			this.menuFile.Text = "&File";
			this.menuAdd.Text = "&Add images...";
			this.menuAdd.Click += new System.EventHandler(this.menuAdd_Click);
			this.menuRemove.Text = "&Remove from list";
			this.menuRemove.Click += new System.EventHandler(this.menuRemove_Click);
			this.menuSave.Text = "&Save decrypted images...";
			this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
			this.menuExit.Text = "E&xit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			this.menuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFilter, this.menuSortOpen, this.menuSortName, this.menuTile });
			this.menuView.Text = "&View";
			this.menuFilter.Text = "&Show";
			this.menuSortOpen.Checked = true;
			this.menuSortOpen.Text = "Sort by &open order";
			this.menuSortOpen.Click += new System.EventHandler(this.menuSort_Click);
			this.menuSortName.Text = "Sort by file &name";
			this.menuSortName.Click += new System.EventHandler(this.menuSort_Click);
			this.menuTile.Text = "&Tiles";
			this.menuCard.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuVerify, this.menuLogin, this.menuLogout, this.menuChangePW, this.menuBackup, this.menuCardInfo });
			this.menuCard.Text = "&Card";
			this.menuVerify.Text = "&Verify selected images";
			this.menuVerify.Click += new System.EventHandler(this.menuVerify_Click);
			this.menuLogin.Text = "&Log in...";
			this.menuLogin.Click += new System.EventHandler(this.menuLogin_Click);
			this.menuLogout.Text = "Log &out";
			this.menuLogout.Click += new System.EventHandler(this.menuLogout_Click);
			this.menuChangePW.Text = "&Change password...";
			this.menuChangePW.Click += new System.EventHandler(this.menuChangePW_Click);
			this.menuBackup.Text = "&Back up card data...";
			this.menuBackup.Click += new System.EventHandler(this.menuBackup_Click);
			this.menuCardInfo.Text = "Card &information...";
			this.menuCardInfo.Click += new System.EventHandler(this.menuCardInfo_Click);
			// 
			// timerDeviceCheck
			// 
			this.timerDeviceCheck.Interval = 3000;
			this.timerDeviceCheck.Tick += new System.EventHandler(this.timerDeviceCheck_Tick);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(900, 600);
			this.Controls.Add(this.thumbnailView1);
			this.Controls.Add(this.textDetails);
			this.Controls.Add(this.panelButtons);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.Text = AssemblyInfo.AssemblyAppName;
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private CustomControl.IThumbnailItem CreateItem()
		{
			return new ThumbnailItem();
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// The runner is started before the first device check is queued, the timer begins only
			// after that check is waiting, and then the list is drawn from the controller's
			// contents.
			m_taskRunner.Start();
			m_taskRunner.Add(new DeviceCheckTask());
			timerDeviceCheck.Start();
			RefreshList();
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The timer is stopped before the runner so no tick can queue a device check on a
			// stopped runner; the card handlers are detached so the device stops calling into the
			// closed form.
			timerDeviceCheck.Stop();
			m_taskRunner.Stop();
			m_cardDevice.deviceConnectStateChanged -= new EventHandler(cardDevice_deviceConnectStateChanged);
			m_cardDevice.currentVerifyProgressCallBack -= new DllCallBackEventHandler(cardDevice_currentVerifyProgressCallBack);
		}

		private void menuExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		// ---- タスク --------------------------------------------------------------------------

		private void timerDeviceCheck_Tick(object sender, EventArgs e)
		{
			// A check is queued only when the runner has nothing pending, so a long add or verify
			// batch does not collect a backlog of device checks every three seconds.
			if (m_taskRunner.IsIdle)
			{
				m_taskRunner.Add(new DeviceCheckTask());
			}
		}

		private void taskRunner_TaskCompleted(object sender, ProcessCallbackEventArgs e)
		{
			// A completion without a task is ignored; task types not listed, such as device
			// checks, pass through the switch with no action.
			if (e.Task == null) return;
			switch (e.Task.TaskType)
			{
				case EnumTaskType.kEnumTaskType_FileAdd:
					// Shows progress as, for example, "2/5 photo.jpg" and rebuilds the list so
					// each file appears as soon as its task finishes.
					statusLabel.Text = string.Format("{0}/{1} {2}", e.ProcessIndex, e.TotalProcessCount, Path.GetFileName(e.Task.FilePath()));
					RefreshList();
					// Only the last file of the batch, e.g. 5 of 5, updates the card commands.
					if (e.ProcessIndex == e.TotalProcessCount)
					{
						UpdateCardCommands();
					}
					break;
				case EnumTaskType.kEnumTaskType_Verify:
					// Late completions update the dialog only while it exists; the last task of
					// the batch starts its delayed hide.
					if (m_verifyProgress != null)
					{
						m_verifyProgress.SetCurrentString(Path.GetFileName(e.Task.FilePath()));
						m_verifyProgress.SetPageProgress(e.ProcessIndex, e.TotalProcessCount);
						if (e.ProcessIndex == e.TotalProcessCount)
						{
							m_verifyProgress.DelayHide();
						}
					}
					break;
				case EnumTaskType.kEnumTaskType_DecryptoThumbnail:
					// A decrypted thumbnail changes its image and encryption state, so the list is
					// rebuilt.
					RefreshList();
					break;
			}
		}

		private void taskRunner_TaskError(object sender, ErrorArgs e)
		{
			MyErrorMessage.ShowSDKErrorMessage(e.ErrorCode);
		}

		// ---- 一覧 -----------------------------------------------------------------------------

		/// <summary>
		/// 表示リストを作り直して一覧と詳細を更新する
		/// </summary>
		internal void RefreshList()
		{
			// Index is saved before the display list is rebuilt and restored afterwards, so the
			// current image, and with it the details box, stays at the same position.
			int index = m_mainController.Index;
			m_mainController.CreateDispThumbList();
			thumbnailView1.ItemCount = m_mainController.ThumbnailCount();
			m_mainController.Index = index;
			ShowDetails();
		}

		private bool thumbnailView1_RetrieveItem(object sender, CustomControl.ThumbnailView.RetrieveItemArgs e)
		{
			// Fills one item by pointing Index at e.index, reading that image's data and restoring
			// the previous Index, so the caller's current image is unchanged; it returns false
			// without touching Index for a non-ThumbnailItem or an index at or past the count.
			ThumbnailItem item = e.itemControl as ThumbnailItem;
			int current = m_mainController.Index;
			if (item == null || e.index >= m_mainController.ThumbnailCount()) return false;
			m_mainController.Index = e.index;

			Bitmap bitmap = m_mainController.ThumbnailBitmap;
			// The item gets its own Bitmap built from the controller's bitmap rather than sharing
			// that instance.
			item.Image = bitmap != null ? new Bitmap(bitmap) : null;
			item.LabelName = m_mainController.FileNameFromIndex(e.index);
			item.Selected = m_mainController.Select;
			item.ItemFocused = m_mainController.Focus;
			item.VerifyIcon = VerifyIcon();
			// Three encryption states: no encrypted data shows no icon, decrypted data shows the
			// OK icon, and data not yet decrypted shows the encrypted icon.
			if (!m_mainController.HasEncData)
			{
				item.EncryptoIcon = ThumbnailItem.EnumEncryptoIcon.kEncryptoIcon_None;
			}
			else
			{
				item.EncryptoIcon = m_mainController.IsDecrypted ? ThumbnailItem.EnumEncryptoIcon.kEncryptoIcon_DecryptoOK : ThumbnailItem.EnumEncryptoIcon.kEncryptoIcon_HaveEncData;
			}
			e.toolTip = m_mainController.FullPath;

			m_mainController.Index = current;
			return true;
		}

		/// <summary>
		/// カレント画像の検証アイコン
		/// </summary>
		private ThumbnailItem.EnumVerifyIcon VerifyIcon()
		{
			// Checks run in order: no verification data, then not yet verified, then result 0 as
			// OK, the single code 0xB006 as NG, and any other result as VerifyOutside.
			if (!m_mainController.HasVerifyData) return ThumbnailItem.EnumVerifyIcon.kVerifyIcon_None;
			if (!m_mainController.IsVerified) return ThumbnailItem.EnumVerifyIcon.kVerifyIcon_HaveVerifyData;
			if (m_mainController.VerifyResult == 0) return ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyOK;
			if (m_mainController.VerifyResult == 0xB006) return ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyNG;
			return ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyOutside;
		}

		private void thumbnailView1_ItemUpdate(object sender, CustomControl.ThumbnailItemUpdateArgs e)
		{
			// Every case except DeleteKey ends in ShowDetails for the new current image; DeleteKey
			// returns early because RemoveSelected already rebuilds the list and details.
			switch (e.Type)
			{
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.SelectClear:
					m_mainController.UnSelectAllThumbnail();
					break;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.Select:
					// Shift selects the inclusive range between the anchor and the clicked index
					// in either direction, e.g. anchor 7 and a click on 3 select 3 through 7.
					if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
					{
						m_mainController.SelectMultiThumbnail(Math.Min(m_anchorIndex, e.Index), Math.Max(m_anchorIndex, e.Index));
					}
					else
					{
						m_anchorIndex = e.Index;
					}
					SetCurrent(e.Index, true);
					break;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.NonSelect:
					SetCurrent(e.Index, false);
					break;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.SpaceKey:
					// Ctrl+クリックはアイテム側で反転済み、スペースキーはここで反転する
					m_mainController.Index = e.Index;
					// Index is set first so Select reads this item; without both e.Control and
					// e.Item the controller's state is inverted, e.g. a selected item becomes
					// unselected.
					bool selected = e.Control != null && e.Item != null ? e.Item.Selected : !m_mainController.Select;
					SetCurrent(e.Index, selected);
					if (e.Item != null) e.Item.Selected = selected;
					m_anchorIndex = e.Index;
					break;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.SelectAll:
					m_mainController.SelectAllThumbnail();
					thumbnailView1.ItemCount = m_mainController.ThumbnailCount();
					break;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.DeleteKey:
					RemoveSelected();
					return;
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.EnterKey:
				case CustomControl.ThumbnailItemUpdateArgs.UpdateType.DoubleClick:
					OpenPreview(e.Index);
					break;
			}
			ShowDetails();
		}

		private void SetCurrent(int index, bool selected)
		{
			// Index must be set first because Select and FullPath both act on the current index;
			// focus then moves to that file's path.
			m_mainController.Index = index;
			m_mainController.Select = selected;
			m_mainController.SetFocus(m_mainController.FullPath);
		}

		// ---- 詳細 -----------------------------------------------------------------------------

		internal void ShowDetails()
		{
			// An empty list or a missing image clears the box instead of leaving stale details.
			EDSDKImage image = m_mainController.Image;
			if (image == null || m_mainController.ThumbnailCount() == 0)
			{
				textDetails.Text = "";
				return;
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(LocalizeString.String_FileInfo);
			sb.AppendLine("  " + Path.GetFileName(m_mainController.FullPath));
			sb.AppendLine("  " + image.DateTime);
			sb.AppendLine(LocalizeString.String_ModelName + ": " + image.MakerName + " " + image.ModelName);
			// The body ID is printed only when marked valid, otherwise a dash.
			sb.AppendLine(LocalizeString.String_SerialNo + ": " + (image.IsValidBodyID ? image.BodyID.ToString() : "-"));
			if (image.IsValidGPS)
			{
				sb.AppendLine(LocalizeString.String_GPSInfo);
				sb.AppendLine("  " + LocalizeString.String_GPSLatitude + " " + image.GPSLatitude);
				sb.AppendLine("  " + LocalizeString.String_GPSLongitude + " " + image.GPSLongitude);
				sb.AppendLine("  " + LocalizeString.String_GPSAltitude + " " + image.GPSAltitude);
				sb.AppendLine("  " + LocalizeString.String_GPSMapDatNum + " " + image.GPSMapDatNum);
				sb.AppendLine("  " + LocalizeString.String_GPSStatus + " " + image.GPSStatus);
				sb.AppendLine("  " + LocalizeString.String_GPSTime + " " + image.GPSTime);
			}
			sb.AppendLine(LocalizeString.String_VerifyResult + ":");
			// Reuses VerifyIcon so the text agrees with the list icon for the same image.
			switch (VerifyIcon())
			{
				case ThumbnailItem.EnumVerifyIcon.kVerifyIcon_None:
					sb.AppendLine("  " + LocalizeString.String_VerifyHaveNoVerificationData);
					break;
				case ThumbnailItem.EnumVerifyIcon.kVerifyIcon_HaveVerifyData:
					sb.AppendLine("  " + LocalizeString.String_VerifyResultNO);
					break;
				case ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyOK:
					sb.AppendLine("  " + LocalizeString.String_VerifyResultOK);
					break;
				case ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyOutside:
					sb.AppendLine("  " + LocalizeString.String_VerifyResultOutSide);
					break;
				case ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyNG:
					sb.AppendLine("  " + LocalizeString.String_VerifyResultNG);
					EDSDK.EdsSecVerifyResultDesc desc = m_mainController.VerifyResultDesc;
					// Lists one message per result entry up to resultCount, then a
					// multiple-exposure note when the image has that flag.
					for (int i = 0; i < desc.resultCount; i++)
					{
						sb.AppendLine("  " + MyVerifyResultMessage.VerifyResultStr(desc.result[i]));
					}
					if (image.IsMultipleExposure)
					{
						sb.AppendLine("  " + LocalizeString.String_VerifyErr_MultipleExposure);
					}
					break;
			}
			sb.AppendLine(LocalizeString.String_ImageEncStatus + ":");
			// Same three-way encryption status as the list icon: not encrypted, decryptable, or
			// still encrypted.
			sb.AppendLine("  " + (!m_mainController.HasEncData ? LocalizeString.String_EncStatus_NotEncrypted
				: m_mainController.IsDecrypted ? LocalizeString.String_EncStatus_CanDecrypto : LocalizeString.String_EncStatus_Encrypted));
			textDetails.Text = sb.ToString();
		}

		// ---- 画像の追加と削除 -----------------------------------------------------------------

		private void menuAdd_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Multiselect = true;
				dialog.Filter = LocalizeString.String_FileSelectFilter;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					AddImages(dialog.FileNames);
				}
			}
		}

		/// <summary>
		/// 1ファイルごとに FileAddTask を登録する
		/// </summary>
		internal void AddImages(string[] files)
		{
			// Each task gets a 1-based position and the batch size, e.g. three files give (1,3),
			// (2,3) and (3,3).
			for (int i = 0; i < files.Length; i++)
			{
				m_taskRunner.Add(new FileAddTask(new FileAddContext(m_mainController, files[i], i + 1, files.Length)));
			}
		}

		private void menuRemove_Click(object sender, EventArgs e)
		{
			RemoveSelected();
		}

		private void RemoveSelected()
		{
			// Deletes the selected entries from the controller, then rebuilds the list, which also
			// refreshes the details.
			m_mainController.DeleteSelectedThumbnail();
			RefreshList();
		}

		// ---- 表示 -----------------------------------------------------------------------------

		private void menuFilterItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem clicked = (ToolStripMenuItem)sender;
			// Checks only the clicked entry so the submenu behaves like a radio group, then
			// applies its view mode from the Tag.
			foreach (ToolStripMenuItem item in menuFilter.DropDownItems)
			{
				item.Checked = (item == clicked);
			}
			m_mainController.ImageViewMode = (MainController.EnumImgViewMode)clicked.Tag;
			RefreshList();
		}

		private void menuSort_Click(object sender, EventArgs e)
		{
			// The two sort items act as a pair: only the sender is checked, and file-name order is
			// chosen only when the name item was clicked.
			menuSortOpen.Checked = (sender == menuSortOpen);
			menuSortName.Checked = (sender == menuSortName);
			m_mainController.ThumbSortMode = menuSortName.Checked ? MainController.EnumThumbSortMode.kEnumThumbSortMode_FileName : MainController.EnumThumbSortMode.kEnumThumbSortMode_Open;
			RefreshList();
		}

		private void menuTileItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem clicked = (ToolStripMenuItem)sender;
			foreach (ToolStripMenuItem item in menuTile.DropDownItems)
			{
				item.Checked = (item == clicked);
			}
			// Pixel sizes indexed by tile mode, e.g. "Medium tiles" is mode 2 and gets 130; there
			// must be an entry for every mode.
			int[] sizes = { 80, 100, 130, 160 };
			ThumbnailItem.ThumbColDispMode = (ThumbnailItem.EnumThumbColDispMode)clicked.Tag;
			thumbnailView1.ThumbnailImageSize = sizes[(int)ThumbnailItem.ThumbColDispMode];
			RefreshList();
		}

		// ---- プレビュー -----------------------------------------------------------------------

		private void OpenPreview(int index)
		{
			// An already open path, compared case-insensitively, only brings its window forward; a
			// null path opens nothing.
			m_mainController.Index = index;
			string path = m_mainController.FullPath;
			if (path == null) return;
			foreach (PreviewData open in m_previews)
			{
				if (string.Compare(open.fullPath, path, true) == 0)
				{
					open.hPreview.Activate();
					return;
				}
			}
			PreviewData data = new PreviewData();
			data.fullPath = path;
			// The verify and encryption state is read once here and stored with the new window's
			// data.
			data.hasVerifyData = m_mainController.HasVerifyData;
			data.hasEncData = m_mainController.HasEncData;
			data.isDecrypted = m_mainController.IsDecrypted;
			data.isVerified = m_mainController.IsVerified;
			data.verifyResult = m_mainController.VerifyResult;
			data.hPreview = new PreviewForm(data);
			data.hPreview.FormClosed += delegate { m_previews.Remove(data); };
			m_previews.Add(data);
			data.hPreview.Show(this);
		}

		// ---- カード ---------------------------------------------------------------------------

		private void cardDevice_deviceConnectStateChanged(object sender, EventArgs e)
		{
			// When raised off the UI thread, the call is re-posted through BeginInvoke and handled
			// there.
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(cardDevice_deviceConnectStateChanged), sender, e);
				return;
			}
			// カードが抜かれたらログアウトする
			if (!m_cardDevice.ValidConnection && m_mainController.LoginStatus)
			{
				m_mainController.LoginStatus = false;
				RefreshList();
			}
			UpdateCardCommands();
		}

		/// <summary>
		/// カードの状態をステータス行に表示し、コマンドの有効無効を合わせる
		/// </summary>
		private void UpdateCardCommands()
		{
			// {0:D10} pads the serial to ten digits, e.g. 12345 shows as 0000012345; the card
			// status value indexes the four texts, so their order must follow that enum.
			bool connected = m_cardDevice.ValidConnection;
			bool login = m_mainController.LoginStatus;
			if (!connected)
			{
				statusLabel.Text = "No card";
			}
			else
			{
				string[] status = { "invalid card", "verification only", "verification and decryption", "not activated" };
				statusLabel.Text = string.Format("Card {0:D10}: {1}{2}", m_cardDevice.CardSerial, status[(int)m_cardDevice.CardStatus],
					login ? ", logged in as " + m_mainController.LoginUserName : "");
			}
			// Verify, change password and card info need a connected card; log in needs a card and
			// no login; log out, backup and saving need a login.
			buttonVerify.Enabled = menuVerify.Enabled = connected;
			buttonLogin.Enabled = menuLogin.Enabled = connected && !login;
			menuLogout.Enabled = login;
			menuChangePW.Enabled = connected;
			menuCardInfo.Enabled = connected;
			menuBackup.Enabled = login;
			buttonSave.Enabled = menuSave.Enabled = login;
		}

		private void menuVerify_Click(object sender, EventArgs e)
		{
			// An empty selection is rejected before any dialog or task is created.
			string[] files = m_mainController.SelectedThumbnailStringList();
			if (files.Length == 0)
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoImageSelected);
				return;
			}
			// The flag is reset and the dialog assigned before tasks are queued, so callbacks from
			// the first task already find it.
			m_verifyCanceled = false;
			m_verifyProgress = new ProgressForm();
			m_verifyProgress.InitializeProgress(LocalizeString.String_VerifySelectedImage, LocalizeString.String_ProgressVerifiedCount, files.Length);
			m_verifyProgress.progressCanceled += new EventHandler(verifyProgress_progressCanceled);
			for (int i = 0; i < files.Length; i++)
			{
				m_taskRunner.Add(new VerifyTask(new VerifyInfoContext(m_mainController, files[i], i + 1, files.Length)));
			}
			// Once ShowToCenter returns, the dialog is disposed and the field cleared so later
			// callbacks skip it, and the list is rebuilt to show new results.
			m_verifyProgress.ShowToCenter();
			m_verifyProgress.Dispose();
			m_verifyProgress = null;
			RefreshList();
		}

		private void verifyProgress_progressCanceled(object sender, EventArgs e)
		{
			// The flag is set first so the running SDK verification stops at its next progress
			// callback; the runner is then asked to cancel verify tasks and the dialog is hidden.
			m_verifyCanceled = true;
			m_taskRunner.Cancel(EnumTaskType.kEnumTaskType_Verify);
			m_verifyProgress.DelayHide();
		}

		private bool cardDevice_currentVerifyProgressCallBack(object sender, DllCallBackArgs e)
		{
			// Returning false aborts the SDK operation; the dialog is held in a local so the
			// posted delegate keeps it even if the field is cleared before that delegate runs.
			if (m_verifyCanceled) return false;
			if (m_verifyProgress != null)
			{
				ProgressForm progress = m_verifyProgress;
				BeginInvoke(new MethodInvoker(delegate { progress.SetCurrentProgress((int)e.Percent); }));
			}
			return true;
		}

		private static bool IsNumber(string text)
		{
			// True only for a non-empty string of ASCII digits, e.g. "0420" passes, while "",
			// "12a4" and full-width digits fail.
			if (string.IsNullOrEmpty(text)) return false;
			foreach (char c in text)
			{
				if (c < '0' || c > '9') return false;
			}
			return true;
		}

		private void menuLogin_Click(object sender, EventArgs e)
		{
			using (UserInputForm dialog = new UserInputForm("Log in", new string[] { "User name:", "Password:" }, 1))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Login(dialog.Values[0], dialog.Values[1]);
				}
			}
		}

		/// <summary>
		/// ログインして、復号が必要なサムネイルの DecryptoTask を登録する
		/// </summary>
		internal void Login(string userName, string password)
		{
			// Cards that can only verify or are not activated are refused before the password is
			// checked; other card states go on to login.
			switch (m_cardDevice.CardStatus)
			{
				case EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerify:
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoDecryptoFuncCard);
					return;
				case EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_NoActivatedOSCard:
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoActivatedOSCard);
					return;
			}
			if (!IsNumber(password))
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_InvalidPWLength);
				return;
			}
			uint error = m_cardDevice.UserLogin(userName, password);
			// A wrong user or password gets the application message, any other nonzero code gets
			// the SDK message, and neither marks the user logged in.
			if (error == ErrorCode.kErr_IncorrectUserPW)
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_IncorrectUserPW);
				return;
			}
			if (error != ErrorCode.kErr_None)
			{
				MyErrorMessage.ShowSDKErrorMessage(error);
				return;
			}
			m_mainController.LoginStatus = true;
			m_mainController.LoginUserName = userName;
			// After login, each file from DispThumbnailList that still needs decrypting gets a
			// DecryptoTask numbered among those files only, e.g. 2 of 5 listed files give 1/2 and
			// 2/2.
			string[] files = m_mainController.DispThumbnailList();
			List<string> targets = new List<string>();
			foreach (string file in files)
			{
				if (m_mainController.IsNeedDecryptoThumbnail(file)) targets.Add(file);
			}
			for (int i = 0; i < targets.Count; i++)
			{
				m_taskRunner.Add(new DecryptoTask(new DecryptoInfoContext(m_mainController, targets[i], i + 1, targets.Count)));
			}
			UpdateCardCommands();
		}

		private void menuLogout_Click(object sender, EventArgs e)
		{
			// Logs out of the card before clearing the controller's login state, then updates
			// commands and rebuilds the list.
			m_cardDevice.UserLogout();
			m_mainController.LoginStatus = false;
			UpdateCardCommands();
			RefreshList();
		}

		private void menuChangePW_Click(object sender, EventArgs e)
		{
			using (UserInputForm dialog = new UserInputForm("Change password", new string[] { "User name:", "Old password:", "New password:", "Confirm password:" }, 1))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					ChangePassword(dialog.Values[0], dialog.Values[1], dialog.Values[2], dialog.Values[3]);
				}
			}
		}

		internal void ChangePassword(string userName, string oldPassword, string newPassword, string confirmPassword)
		{
			// Both passwords must be all digits and the confirmation must match before the card is
			// called; any result other than a wrong password, including kErr_None, goes to
			// ShowSDKErrorMessage.
			if (!IsNumber(oldPassword) || !IsNumber(newPassword))
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_InvalidPWLength);
				return;
			}
			if (newPassword != confirmPassword)
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_ErrorConfirmUserPW);
				return;
			}
			uint error = m_cardDevice.ChangeUserPW(userName, oldPassword, newPassword);
			if (error == ErrorCode.kErr_IncorrectUserPW)
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_IncorrectUserPW);
			}
			else
			{
				MyErrorMessage.ShowSDKErrorMessage(error);
			}
		}

		private void menuBackup_Click(object sender, EventArgs e)
		{
			using (UserInputForm dialog = new UserInputForm("Back up card data", new string[] { "Password:" }, 0))
			using (SaveFileDialog fileDialog = new SaveFileDialog())
			{
				// The file dialog opens only if the password dialog was confirmed, because &&
				// stops at the first false.
				if (dialog.ShowDialog(this) == DialogResult.OK && fileDialog.ShowDialog(this) == DialogResult.OK)
				{
					Backup(dialog.Values[0], fileDialog.FileName);
				}
			}
		}

		internal void Backup(string password, string fileName)
		{
			// The backup runs only if the stream was created, and the stream is released right
			// after; whichever code came last, creation or backup, is passed to
			// ShowSDKErrorMessage.
			IntPtr stream;
			uint error = LibraryCom.EdsCreateFileStream(fileName, EDSDKOriginal.EdsFileCreateDisposition.CreateAlways, EDSDKOriginal.EdsAccess.Write, out stream);
			if (error == ErrorCode.kErr_None)
			{
				error = m_cardDevice.BackupXMC(password, stream);
				LibraryCom.EdsRelease(stream);
			}
			MyErrorMessage.ShowSDKErrorMessage(error);
		}

		private void menuCardInfo_Click(object sender, EventArgs e)
		{
			using (CardInfoForm form = new CardInfoForm(m_cardDevice.CardSerial))
			{
				form.ShowDialog(this);
			}
		}

		private void menuSave_Click(object sender, EventArgs e)
		{
			// Saving needs a card that can decrypt and then a logged-in user, checked in that
			// order; the list is rebuilt after the save dialog closes.
			if (m_cardDevice.CardStatus != EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerifyAndDecrypto)
			{
				MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoDecryptoFuncCard);
				return;
			}
			if (!m_mainController.LoginStatus)
			{
				MyErrorMessage.ShowSDKErrorMessage(ErrorCode.kErr_NeedToLoginDeviceKey);
				return;
			}
			using (SaveForm form = new SaveForm())
			{
				form.ShowDialog(this);
			}
			RefreshList();
		}
	}
}
