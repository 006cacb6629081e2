/*
 * Dialog that collects save options for decrypting images and then runs the save in two background
 * passes. The constructor restores the radio and combo choices from hidden labels bound to
 * application settings, and the change handlers write each choice back as a code. On Save the form
 * validates the add string and the folders and fills a SaveSettingInfo. CheckProc then runs on a
 * pool thread and gathers candidate files into the target list through AddToTarget while a wait
 * form is shown. DecryptoProc then decrypts each target through the card device into a memory
 * stream and writes it to the path DecryptoFilePath builds. It reports progress through callbacks
 * that re-post themselves to the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text;
using System.Collections.Generic;
using System.Threading;

using WeldaVia.Strings;

namespace WeldaVia
{
	/// <summary>
	/// Summary description for SaveForm.
	/// </summary>
	public class SaveForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Capacity of the StringBuilders passed to the shell and kernel path calls, and the limit
		/// a computed save path must stay under for AddToTarget to keep a file.
		/// </summary>
		public const int MAX_PATH = 260;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.RadioButton radioTgtSelected;
		private System.Windows.Forms.RadioButton radioTgtOpened;
		private System.Windows.Forms.RadioButton radioTgtSpecFolder;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonTgtRef;
		private System.Windows.Forms.TextBox textTarget;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button buttonDstRef;
		private System.Windows.Forms.TextBox textDst;
		private System.Windows.Forms.RadioButton radioDstSpecFolder;
		private System.Windows.Forms.RadioButton radioDstOrgFolder;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox textAddString;
		private System.Windows.Forms.RadioButton radioFileAddStrings;
		private System.Windows.Forms.RadioButton radioFileNoModify;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboAddLocation;
		private System.Windows.Forms.CheckBox checkOverWrite;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// The four dbg labels hold the saved choices as codes ("1", "2", "3") through data
		/// bindings to Settings.Default set up in InitializeComponent; the constructor reads them
		/// and the change handlers write them.
		/// </summary>
		private System.Windows.Forms.Label dbgRadioImageSave;
		private System.Windows.Forms.Label dbgRadioDestFolder;
		private System.Windows.Forms.Label dbgRadioFileName;
		private System.Windows.Forms.Label dbgComboAddStr;

		/// <summary>
		/// Order matters: InitializeComponent must run first, because it binds the dbg labels to
		/// the settings and wires the CheckedChanged handlers that the radio setup below relies on.
		/// </summary>
		public SaveForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_saveSetting = new SaveSettingInfo();

			m_mainController = MainController.Instance;

			m_hProgressForm = new ProgressForm();
			// The progress form's cancel event only raises m_cancelProgress; the running worker
			// and the DLL progress callback read that flag.
			m_hProgressForm.progressCanceled += new EventHandler(onCancelProgress);

			m_cardDevice = EDSSecCardDevice.Instance;
			// Subscribed for the dialog's lifetime and removed again in Dispose.
			m_cardDevice.currentDecryptoProgressCallBack += new DllCallBackEventHandler(currentDecryptoProgressCallBack);

			// Index 0 of this list means adding before the name and index 1 after it;
			// buttonSave_Click and comboAddLocation_SelectedIndexChanged rely on this order.
			List<string> array = new List<string>();
			array.Add(LocalizeString.String_AddtoFront);
			array.Add(LocalizeString.String_AddtoBack);
			comboAddLocation.DataSource = array;
			comboAddLocation.DisplayMember = "DisplayName";

			m_targetArray = new List<string>();
			m_targetSaveArray = new List<string>();
			// radioButton 設定
#region 保存対象指定
			radioTgtSelected.Checked = false;
			// Clearing all three first makes the later assignment a real false-to-true change, so
			// that button's CheckedChanged handler runs and sets textTarget and buttonTgtRef.
			radioTgtOpened.Checked = false;
			radioTgtSpecFolder.Checked = false;
			// Codes: "2" picks all opened images, "3" a given folder, and anything else, empty
			// text included, the selected images.
			if(string.Compare(dbgRadioImageSave.Text, "2") == 0)
			{
				radioTgtOpened.Checked = true;
			}
			else if(string.Compare(dbgRadioImageSave.Text, "3") == 0)
			{
				radioTgtSpecFolder.Checked = true;
			}
			else
			{
				radioTgtSelected.Checked = true;
			}
#endregion

#region 保存先の指定
			radioDstOrgFolder.Checked = false;
			radioDstSpecFolder.Checked = false;
			// Here the Enabled states are also set directly; "2" means a chosen destination
			// folder, and any other value means the original folder.
			if(string.Compare(dbgRadioDestFolder.Text, "2") == 0)
			{
				textDst.Enabled = true;
				buttonDstRef.Enabled = true;
				radioDstSpecFolder.Checked = true;
			}
			else
			{
				textDst.Enabled = false;
				buttonDstRef.Enabled = false;
				radioDstOrgFolder.Checked = true;
			}

			radioFileNoModify.Checked = false;
			radioFileAddStrings.Checked = false;
			// For the file name, "2" means keep the name unchanged and any other value means add
			// the string.
			if(string.Compare(dbgRadioFileName.Text, "2") == 0)
			{
				comboAddLocation.Enabled = false;
				textAddString.Enabled = false;
				radioFileNoModify.Checked = true;
			}
			else
			{
				comboAddLocation.Enabled = true;
				textAddString.Enabled = true;
				radioFileAddStrings.Checked = true;
			}
			//コンボボックスの選択値を決める
			if(string.Compare(dbgComboAddStr.Text, "2") == 0)
			{
				comboAddLocation.SelectedIndex = 1;
			}
			else
			{
				comboAddLocation.SelectedIndex = 0;
			}
#endregion
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call touches managed objects; the unsubscription below uses a new
			// delegate for the same method and instance, which compares equal to the one added in
			// the constructor and so removes it.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// A closed dialog no longer takes the card's progress: the next save's decryption
				// would otherwise call into this disposed form and stop.
				m_cardDevice.currentDecryptoProgressCallBack -= new DllCallBackEventHandler(currentDecryptoProgressCallBack);
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.dbgRadioImageSave = new System.Windows.Forms.Label();
			this.buttonTgtRef = new System.Windows.Forms.Button();
			this.textTarget = new System.Windows.Forms.TextBox();
			this.radioTgtSpecFolder = new System.Windows.Forms.RadioButton();
			this.radioTgtSelected = new System.Windows.Forms.RadioButton();
			this.radioTgtOpened = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.dbgRadioDestFolder = new System.Windows.Forms.Label();
			this.buttonDstRef = new System.Windows.Forms.Button();
			this.textDst = new System.Windows.Forms.TextBox();
			this.radioDstSpecFolder = new System.Windows.Forms.RadioButton();
			this.radioDstOrgFolder = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.dbgComboAddStr = new System.Windows.Forms.Label();
			this.dbgRadioFileName = new System.Windows.Forms.Label();
			this.checkOverWrite = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboAddLocation = new System.Windows.Forms.ComboBox();
			this.textAddString = new System.Windows.Forms.TextBox();
			this.radioFileAddStrings = new System.Windows.Forms.RadioButton();
			this.radioFileNoModify = new System.Windows.Forms.RadioButton();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.dbgRadioImageSave);
			this.groupBox1.Controls.Add(this.buttonTgtRef);
			this.groupBox1.Controls.Add(this.textTarget);
			this.groupBox1.Controls.Add(this.radioTgtSpecFolder);
			this.groupBox1.Controls.Add(this.radioTgtSelected);
			this.groupBox1.Controls.Add(this.radioTgtOpened);
			this.groupBox1.Font = null;
			this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// dbgRadioImageSave
			// 
			this.dbgRadioImageSave.AccessibleDescription = null;
			this.dbgRadioImageSave.AccessibleName = null;
			resources.ApplyResources(this.dbgRadioImageSave, "dbgRadioImageSave");
			this.dbgRadioImageSave.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "dbgTxtImageSave", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.dbgRadioImageSave.Font = null;
			this.dbgRadioImageSave.Name = "dbgRadioImageSave";
			this.dbgRadioImageSave.Text = global::WeldaVia.Properties.Settings.Default.dbgTxtImageSave;
			// 
			// buttonTgtRef
			// 
			this.buttonTgtRef.AccessibleDescription = null;
			this.buttonTgtRef.AccessibleName = null;
			resources.ApplyResources(this.buttonTgtRef, "buttonTgtRef");
			this.buttonTgtRef.BackgroundImage = null;
			this.buttonTgtRef.Font = null;
			this.buttonTgtRef.Name = "buttonTgtRef";
			this.buttonTgtRef.UseVisualStyleBackColor = true;
			this.buttonTgtRef.Click += new System.EventHandler(this.buttonTgtRef_Click);
			// 
			// textTarget
			// 
			this.textTarget.AccessibleDescription = null;
			this.textTarget.AccessibleName = null;
			resources.ApplyResources(this.textTarget, "textTarget");
			this.textTarget.BackgroundImage = null;
			this.textTarget.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "TextImagesToBeSaved", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.textTarget.Font = null;
			this.textTarget.Name = "textTarget";
			this.textTarget.Text = global::WeldaVia.Properties.Settings.Default.TextImagesToBeSaved;
			// 
			// radioTgtSpecFolder
			// 
			this.radioTgtSpecFolder.AccessibleDescription = null;
			this.radioTgtSpecFolder.AccessibleName = null;
			resources.ApplyResources(this.radioTgtSpecFolder, "radioTgtSpecFolder");
			this.radioTgtSpecFolder.BackgroundImage = null;
			this.radioTgtSpecFolder.Font = null;
			this.radioTgtSpecFolder.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioTgtSpecFolder.Name = "radioTgtSpecFolder";
			this.radioTgtSpecFolder.UseVisualStyleBackColor = true;
			this.radioTgtSpecFolder.CheckedChanged += new System.EventHandler(this.radioTgtSpecFolder_CheckedChanged);
			// 
			// radioTgtSelected
			// 
			this.radioTgtSelected.AccessibleDescription = null;
			this.radioTgtSelected.AccessibleName = null;
			resources.ApplyResources(this.radioTgtSelected, "radioTgtSelected");
			this.radioTgtSelected.BackgroundImage = null;
			this.radioTgtSelected.Font = null;
			this.radioTgtSelected.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioTgtSelected.Name = "radioTgtSelected";
			this.radioTgtSelected.UseVisualStyleBackColor = true;
			this.radioTgtSelected.CheckedChanged += new System.EventHandler(this.radioTgtSelected_CheckedChanged);
			// 
			// radioTgtOpened
			// 
			this.radioTgtOpened.AccessibleDescription = null;
			this.radioTgtOpened.AccessibleName = null;
			resources.ApplyResources(this.radioTgtOpened, "radioTgtOpened");
			this.radioTgtOpened.BackgroundImage = null;
			this.radioTgtOpened.Font = null;
			this.radioTgtOpened.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioTgtOpened.Name = "radioTgtOpened";
			this.radioTgtOpened.UseVisualStyleBackColor = true;
			this.radioTgtOpened.CheckedChanged += new System.EventHandler(this.radioTgtOpened_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.AccessibleDescription = null;
			this.groupBox2.AccessibleName = null;
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.BackgroundImage = null;
			this.groupBox2.Controls.Add(this.dbgRadioDestFolder);
			this.groupBox2.Controls.Add(this.buttonDstRef);
			this.groupBox2.Controls.Add(this.textDst);
			this.groupBox2.Controls.Add(this.radioDstSpecFolder);
			this.groupBox2.Controls.Add(this.radioDstOrgFolder);
			this.groupBox2.Font = null;
			this.groupBox2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// dbgRadioDestFolder
			// 
			this.dbgRadioDestFolder.AccessibleDescription = null;
			this.dbgRadioDestFolder.AccessibleName = null;
			resources.ApplyResources(this.dbgRadioDestFolder, "dbgRadioDestFolder");
			this.dbgRadioDestFolder.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "txtDbgDestFolder", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.dbgRadioDestFolder.Font = null;
			this.dbgRadioDestFolder.Name = "dbgRadioDestFolder";
			this.dbgRadioDestFolder.Text = global::WeldaVia.Properties.Settings.Default.txtDbgDestFolder;
			// 
			// buttonDstRef
			// 
			this.buttonDstRef.AccessibleDescription = null;
			this.buttonDstRef.AccessibleName = null;
			resources.ApplyResources(this.buttonDstRef, "buttonDstRef");
			this.buttonDstRef.BackgroundImage = null;
			this.buttonDstRef.Font = null;
			this.buttonDstRef.Name = "buttonDstRef";
			this.buttonDstRef.UseVisualStyleBackColor = true;
			this.buttonDstRef.Click += new System.EventHandler(this.buttonDstRef_Click);
			// 
			// textDst
			// 
			this.textDst.AccessibleDescription = null;
			this.textDst.AccessibleName = null;
			resources.ApplyResources(this.textDst, "textDst");
			this.textDst.BackgroundImage = null;
			this.textDst.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "TextDestFolder", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.textDst.Font = null;
			this.textDst.Name = "textDst";
			this.textDst.Text = global::WeldaVia.Properties.Settings.Default.TextDestFolder;
			// 
			// radioDstSpecFolder
			// 
			this.radioDstSpecFolder.AccessibleDescription = null;
			this.radioDstSpecFolder.AccessibleName = null;
			resources.ApplyResources(this.radioDstSpecFolder, "radioDstSpecFolder");
			this.radioDstSpecFolder.BackgroundImage = null;
			this.radioDstSpecFolder.Font = null;
			this.radioDstSpecFolder.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioDstSpecFolder.Name = "radioDstSpecFolder";
			this.radioDstSpecFolder.UseVisualStyleBackColor = true;
			this.radioDstSpecFolder.CheckedChanged += new System.EventHandler(this.radioDstSpecFolder_CheckedChanged);
			// 
			// radioDstOrgFolder
			// 
			this.radioDstOrgFolder.AccessibleDescription = null;
			this.radioDstOrgFolder.AccessibleName = null;
			resources.ApplyResources(this.radioDstOrgFolder, "radioDstOrgFolder");
			this.radioDstOrgFolder.BackgroundImage = null;
			this.radioDstOrgFolder.Font = null;
			this.radioDstOrgFolder.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioDstOrgFolder.Name = "radioDstOrgFolder";
			this.radioDstOrgFolder.UseVisualStyleBackColor = true;
			this.radioDstOrgFolder.CheckedChanged += new System.EventHandler(this.radioDstOrgFolder_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.AccessibleDescription = null;
			this.groupBox3.AccessibleName = null;
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.BackgroundImage = null;
			this.groupBox3.Controls.Add(this.dbgComboAddStr);
			this.groupBox3.Controls.Add(this.dbgRadioFileName);
			this.groupBox3.Controls.Add(this.checkOverWrite);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this.comboAddLocation);
			this.groupBox3.Controls.Add(this.textAddString);
			this.groupBox3.Controls.Add(this.radioFileAddStrings);
			this.groupBox3.Controls.Add(this.radioFileNoModify);
			this.groupBox3.Font = null;
			this.groupBox3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// dbgComboAddStr
			// 
			this.dbgComboAddStr.AccessibleDescription = null;
			this.dbgComboAddStr.AccessibleName = null;
			resources.ApplyResources(this.dbgComboAddStr, "dbgComboAddStr");
			this.dbgComboAddStr.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "dbgAddStr", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.dbgComboAddStr.Font = null;
			this.dbgComboAddStr.Name = "dbgComboAddStr";
			this.dbgComboAddStr.Text = global::WeldaVia.Properties.Settings.Default.dbgAddStr;
			// 
			// dbgRadioFileName
			// 
			this.dbgRadioFileName.AccessibleDescription = null;
			this.dbgRadioFileName.AccessibleName = null;
			resources.ApplyResources(this.dbgRadioFileName, "dbgRadioFileName");
			this.dbgRadioFileName.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "dbgFileName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.dbgRadioFileName.Font = null;
			this.dbgRadioFileName.Name = "dbgRadioFileName";
			this.dbgRadioFileName.Text = global::WeldaVia.Properties.Settings.Default.dbgFileName;
			// 
			// checkOverWrite
			// 
			this.checkOverWrite.AccessibleDescription = null;
			this.checkOverWrite.AccessibleName = null;
			resources.ApplyResources(this.checkOverWrite, "checkOverWrite");
			this.checkOverWrite.BackgroundImage = null;
			this.checkOverWrite.Checked = global::WeldaVia.Properties.Settings.Default.ChkIfOverwrite;
			this.checkOverWrite.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::WeldaVia.Properties.Settings.Default, "ChkIfOverwrite", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.checkOverWrite.Font = null;
			this.checkOverWrite.ForeColor = System.Drawing.SystemColors.ControlText;
			this.checkOverWrite.Name = "checkOverWrite";
			this.checkOverWrite.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.Name = "label2";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label1.Name = "label1";
			// 
			// comboAddLocation
			// 
			this.comboAddLocation.AccessibleDescription = null;
			this.comboAddLocation.AccessibleName = null;
			resources.ApplyResources(this.comboAddLocation, "comboAddLocation");
			this.comboAddLocation.BackgroundImage = null;
			this.comboAddLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAddLocation.Font = null;
			this.comboAddLocation.FormattingEnabled = true;
			this.comboAddLocation.Name = "comboAddLocation";
			this.comboAddLocation.SelectedIndexChanged += new System.EventHandler(this.comboAddLocation_SelectedIndexChanged);
			// 
			// textAddString
			// 
			this.textAddString.AccessibleDescription = null;
			this.textAddString.AccessibleName = null;
			resources.ApplyResources(this.textAddString, "textAddString");
			this.textAddString.BackgroundImage = null;
			this.textAddString.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::WeldaVia.Properties.Settings.Default, "TextAddString", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.textAddString.Font = null;
			this.textAddString.Name = "textAddString";
			this.textAddString.Text = global::WeldaVia.Properties.Settings.Default.TextAddString;
			// 
			// radioFileAddStrings
			// 
			this.radioFileAddStrings.AccessibleDescription = null;
			this.radioFileAddStrings.AccessibleName = null;
			resources.ApplyResources(this.radioFileAddStrings, "radioFileAddStrings");
			this.radioFileAddStrings.BackgroundImage = null;
			this.radioFileAddStrings.Font = null;
			this.radioFileAddStrings.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioFileAddStrings.Name = "radioFileAddStrings";
			this.radioFileAddStrings.UseVisualStyleBackColor = true;
			this.radioFileAddStrings.CheckedChanged += new System.EventHandler(this.radioFileAddStrings_CheckedChanged);
			// 
			// radioFileNoModify
			// 
			this.radioFileNoModify.AccessibleDescription = null;
			this.radioFileNoModify.AccessibleName = null;
			resources.ApplyResources(this.radioFileNoModify, "radioFileNoModify");
			this.radioFileNoModify.BackgroundImage = null;
			this.radioFileNoModify.Font = null;
			this.radioFileNoModify.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radioFileNoModify.Name = "radioFileNoModify";
			this.radioFileNoModify.UseVisualStyleBackColor = true;
			this.radioFileNoModify.CheckedChanged += new System.EventHandler(this.radioFileNoModify_CheckedChanged);
			// 
			// buttonSave
			// 
			this.buttonSave.AccessibleDescription = null;
			this.buttonSave.AccessibleName = null;
			resources.ApplyResources(this.buttonSave, "buttonSave");
			this.buttonSave.BackgroundImage = null;
			this.buttonSave.Font = null;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleDescription = null;
			this.buttonCancel.AccessibleName = null;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.BackgroundImage = null;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Font = null;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// SaveForm
			// 
			this.AcceptButton = this.buttonSave;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = null;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveForm";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.SaveForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Snapshot of the dialog's choices, filled in buttonSave_Click before any worker starts
		/// and read by DecryptoFilePath and PathMethod from worker threads.
		/// </summary>
		private SaveSettingInfo m_saveSetting;

		/// <summary>
		/// Shown while CheckProc scans and closed by currentCheckCallBack when the scan ends.
		/// </summary>
		private WaitForm m_WaitForm;
		private ProgressForm m_hProgressForm;

		private MainController m_mainController;
		private EDSSecCardDevice m_cardDevice;
		/// <summary>
		/// Set by the progress form's cancel event and read by the DLL progress callback and
		/// DecryptoProc; the two cancel callbacks reset it to false once a run stops.
		/// </summary>
		private bool m_cancelProgress;

		/// <summary>
		/// Full paths of the files to decrypt, in processing order; filled only through
		/// AddToTarget, and DecryptoProc walks it by index.
		/// </summary>
		private List<string> m_targetArray;
		private List<string> m_targetSaveArray;
		/// <summary>
		/// Folder of the last path DecryptoFilePath computed; set as a side effect of that method
		/// and returned by SavePath.
		/// </summary>
		private string m_savePath;

		/// <summary>
		/// Decides whether images may be written into a folder by running checks in turn, each able
		/// to clear bSave: length, a real temporary file write, the user's ACL read and write
		/// rights, hidden or NetHood folders, and the drive type. Exceptions give false everywhere
		/// except in the hidden and NetHood block, where they leave the result as it was.
		/// </summary>
		public static bool IsFolderCanBeSet(string folder)
		{
			bool bSave = true;

			if (string.IsNullOrEmpty(folder) == true) return false;

			//260 maxから224を引いていた不都合の対応
			if (folder.Length >= 224) {
				return false;
			}

			//* アクセス権チェック
			try
			{
				StringBuilder sb = new StringBuilder(SaveForm.MAX_PATH);
				// With a unique value of 0, GetTempFileName creates an empty file with the "EU"
				// prefix in the folder and writes its full name into sb; a folder that cannot take
				// the file makes the stream open below throw, which lands in the catch.
				Win32API.GetTempFileName(folder, "EU", 0, sb);
				using (FileStream fs = new FileStream(sb.ToString(), FileMode.OpenOrCreate, FileAccess.Write))
				{
					if (fs.CanWrite == false)
					{
						bSave = false;
					}
					fs.Close();
				}
				// The probe file is deleted again so the check leaves nothing behind in the
				// folder.
				if (File.Exists(sb.ToString())) File.Delete(sb.ToString());
			}
			catch
			{
				bSave = false;
			}

			//* システム状態チェック
			if (bSave && string.IsNullOrEmpty(folder) == false)
			{
				// Unix (mono) has no ACLs to read: there the write test above decides alone.
				if (Environment.OSVersion.Platform != PlatformID.Unix)
				try
				{
					UserFileAccessRights r = new UserFileAccessRights(folder);
					// Both reading and writing data are needed; UserFileAccessRights grants a
					// right only when some rule for the user or one of the user's groups allows it
					// and none denies it.
					if ((r.canReadData() == false) || (r.canWriteData() == false))
					{
						bSave = false;
					}
				}
				catch
				{
					bSave = false;
				}

				//* システムフォルダー判別
				try
				{
					DirectoryInfo d = new DirectoryInfo(folder);
					// The root of a drive passes even with the Hidden attribute, because its Name
					// equals its Root.Name; any other hidden folder is refused. Example: for C:\
					// both names are C:\, so the attribute test is skipped.
					if ((0 != String.Compare(d.Root.Name, d.Name)) &&
						(0 != (d.Attributes & System.IO.FileAttributes.Hidden)))
					{
						bSave = false;
					}

					IntPtr pIDL = IntPtr.Zero;
					// Folders directly under the shell's NetHood folder are refused. An exception
					// anywhere in this block is ignored and leaves bSave unchanged. The shell
					// allocates the item list, which is freed again after use.
					Win32API.Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, Win32API.FOLDER_NETHOOD, out pIDL);
					StringBuilder n = new StringBuilder(SaveForm.MAX_PATH);
					if (0 != Win32API.Shell32.SHGetPathFromIDList(pIDL, n))
					{
						// Refused only when the folder's direct parent is the NetHood folder
						// itself; String.CompareTo compares with case.
						if (0 == d.Parent.FullName.CompareTo(n.ToString()))
						{
							bSave = false;
						}
					}
					Marshal.FreeCoTaskMem(pIDL);
				}
				catch
				{ }
			}

			//* ドライブの種類
			if (bSave)
			{
				// DriveInfo is built from the folder path and uses its root; a path it cannot
				// resolve to a drive throws and is refused through the catch.
				try
				{
					DriveInfo d = new DriveInfo(folder);
					switch (d.DriveType)
					{
						case DriveType.Unknown:
						case DriveType.NoRootDirectory:
						// Unknown drives, drives without a root directory and CD-ROM drives are
						// refused; fixed, network and RAM drives pass with no further test.
						case DriveType.CDRom:
							bSave = false;
							break;
						case DriveType.Removable:
							// A removable drive with no medium ready is refused.
							if (d.IsReady == false)
							{
								bSave = false;
							}
							else
							{
								try
								{
									Win32API.Shell32.SHFILEINFO sfi = new Win32API.Shell32.SHFILEINFO();
									Win32API.Shell32.SHGetFileInfo(folder, 0, out sfi,
										(uint)Marshal.SizeOf(sfi),
										Win32API.Shell32.SHGFI_ICONLOCATION);
									// For a ready removable drive the shell icon index of the
									// folder decides: 5 or 6 refuses it, and a failure in this
									// call is ignored and keeps the folder allowed.
									if ((sfi.iIcon == 5) || (sfi.iIcon == 6))
									{
										bSave = false;
									}
								}
								catch
								{ }
							}
							break;
					}
				}
				catch
				{
					bSave = false;
				}
			}

			return bSave;
		}

		/// <summary>
		/// Appends a path, builds its save path through DecryptoFilePath with the current settings,
		/// and drops the entry again if that path is MAX_PATH (260) characters or longer. Example:
		/// a save path of 262 characters removes the entry, so GetListCount does not count it. The
		/// call also updates m_savePath, so m_saveSetting must be filled before this runs.
		/// </summary>
		public void AddToTarget(string inPath)
		{
			m_targetArray.Add(inPath);
			int lastIndex = m_targetArray.Count-1;
			string orgFullPath, saveFullPath;
			DecryptoFilePath(lastIndex, out orgFullPath, out saveFullPath);
			if (saveFullPath.Length >= MAX_PATH) {
				m_targetArray.RemoveAt(lastIndex);
			}
		}

		/// <summary>
		/// Returns the folder of the most recent DecryptoFilePath call, so a caller must read it
		/// right after computing the path for the file it cares about, as DecryptoProc does.
		/// </summary>
		public string SavePath()
		{
			return m_savePath;
		}

		/// <summary>
		/// Number of files kept for decryption; DecryptoProc reads it once before its loop.
		/// </summary>
		public int GetListCount()
		{
			return m_targetArray.Count;
		}

		/// <summary>
		/// 当コントロールから見たm_cardDevice(DLL)の処理進捗処理コールバック関数
		/// </summary>
		/// <param name="sender">NORDEMEXMakerDLLのインスタンス</param>
		/// <param name="e">呼出元に渡す情報（NORDEMEXMakerDLLの処理進捗）</param>
		/// <returns>処理中断フラグ trueは継続 falseは処理を止める</returns>
		/// <remarks>
		/// NORDEMEXMakerDLLの処理進捗＝復号化処理中の現在の値
		/// 当呼出元に渡す情報（NORDEMEXMakerDLLの処理進捗）は復号化処理中の復号化率
		/// そのため、呼出[当PC]側にはないが、メイン処理時のインスタンスから
		/// ・複数ファイル/全ページ復号化処理時　あるファイルのある復号化率　＝対象ファイル(すべて)数分・対象ページ(全部)数分の表示
		/// ・次の復号化時にはリセットされる必要あり
		/// 一つのメイン処理で複数個の子処理を含み、連続動作するケースに合わせ、
		/// DLLの呼出時に[当PC]側で子処理数分のゲージの個数を表示し、一つ一つのゲージを消費して
		/// 次のゲージにとぶ動作
		/// （当コントロールから見たm_cardDevice(DLL)の処理進捗　
		///   m_cardDevice.currentDecryptoProgressCallBack）
		/// →延期変更
		/// </remarks>
		private bool currentDecryptoProgressCallBack(object sender, DllCallBackArgs e)
		{
			// When called off the UI thread, this re-posts itself for the progress bar and answers
			// the DLL at once from the cancel flag.
			if (this.InvokeRequired)
			{
				currentDecryptoProgressCallBackDelegate _call = new currentDecryptoProgressCallBackDelegate(currentDecryptoProgressCallBack);
				object[] _parm = new object[2] { sender, e };
				this.BeginInvoke(_call, _parm);

				// The answer to the DLL here reflects the flag at this moment, not the outcome of
				// the posted update; false asks the DLL to stop the current decryption.
				return !m_cancelProgress;
			}

			if (m_cancelProgress) return false;
			// e.Percent is truncated to an int for the progress form's current bar.
			m_hProgressForm.SetCurrentProgress((int)e.Percent);

			return true;
		}

		/// <summary>
		/// Stores index 0 as "1" and index 1 as "2" in the bound label, which persists the choice
		/// in the settings; repeats of the same index are skipped, and any other index, such as -1
		/// with nothing selected, only updates m_comboAddLocationIdx.
		/// </summary>
		private void comboAddLocation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(m_comboAddLocationIdx != comboAddLocation.SelectedIndex)
			{
				m_comboAddLocationIdx = comboAddLocation.SelectedIndex;
				switch(m_comboAddLocationIdx)
				{
					case 0:
						dbgComboAddStr.Text = "1";
						break;
					case 1:
						dbgComboAddStr.Text = "2";
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Enables the add-string controls and stores "1"; the handler does not test Checked, so it
		/// also runs when this button is cleared by choosing its sibling.
		/// </summary>
		private void radioFileAddStrings_CheckedChanged(object sender, System.EventArgs e)
		{
			comboAddLocation.Enabled = true;
			textAddString.Enabled = true;
			dbgRadioFileName.Text = "1";
		}

		/// <summary>
		/// Disables the add-string controls and stores "2" in the bound label.
		/// </summary>
		private void radioFileNoModify_CheckedChanged(object sender, System.EventArgs e)
		{
			comboAddLocation.Enabled = false;
			textAddString.Enabled = false;
			dbgRadioFileName.Text = "2";
		}

		private void SaveForm_Load(object sender, System.EventArgs e)
		{
			// Under mono a binding writes back to the settings only from a control with a window
			// handle, which the hidden dbg labels do not get by themselves.
			foreach (Label label in new Label[] { dbgRadioImageSave, dbgRadioDestFolder, dbgRadioFileName, dbgComboAddStr })
			{
				// The value itself is discarded; reading Handle is what creates the window handle.
				IntPtr handle = label.Handle;
			}
		}

		/// <summary>
		/// Each target handler disables or enables the folder text box and browse button and stores
		/// its code ("1" selected, "2" opened, "3" folder) in the bound label, which the
		/// constructor reads when the dialog is next opened.
		/// </summary>
		private void radioTgtSelected_CheckedChanged(object sender, System.EventArgs e)
		{
			textTarget.Enabled = false;
			buttonTgtRef.Enabled = false;
			dbgRadioImageSave.Text = "1";
		}

		private void radioTgtOpened_CheckedChanged(object sender, System.EventArgs e)
		{
			textTarget.Enabled = false;
			buttonTgtRef.Enabled = false;
			dbgRadioImageSave.Text = "2";
		}

		private void radioTgtSpecFolder_CheckedChanged(object sender, System.EventArgs e)
		{
			textTarget.Enabled = true;
			buttonTgtRef.Enabled = true;
			dbgRadioImageSave.Text = "3";
		}

		/// <summary>
		/// Destination handlers store "1" for the original folder and "2" for a chosen folder,
		/// enabling the folder controls only for the latter.
		/// </summary>
		private void radioDstOrgFolder_CheckedChanged(object sender, System.EventArgs e)
		{
			textDst.Enabled = false;
			buttonDstRef.Enabled = false;
			dbgRadioDestFolder.Text = "1";
		}

		private void radioDstSpecFolder_CheckedChanged(object sender, System.EventArgs e)
		{
			textDst.Enabled = true;
			buttonDstRef.Enabled = true;
			dbgRadioDestFolder.Text = "2";
		}

		/// <summary>
		/// Writing the chosen folder into textTarget also updates the TextImagesToBeSaved setting
		/// through its binding; a cancelled browse leaves the text as it was.
		/// </summary>
		private void buttonTgtRef_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fBrowser = new FolderBrowserDialog();

			if(fBrowser.ShowDialog() == DialogResult.OK){
				textTarget.Text = fBrowser.SelectedPath;
			}
		}

		/// <summary>
		/// Same as the target browse, but the chosen folder flows into the TextDestFolder setting
		/// through textDst's binding.
		/// </summary>
		private void buttonDstRef_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fBrowser = new FolderBrowserDialog();

			if(fBrowser.ShowDialog() == DialogResult.OK){
				textDst.Text = fBrowser.SelectedPath;
			}
		}

		/// <summary>
		/// buttonCancel also carries DialogResult Cancel, which closes a modal dialog by itself;
		/// Close here also closes the form when it is shown modeless.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Compares the first character of inString with inChar, ignoring case; inString must be
		/// non-empty, since Substring(0, 1) throws on an empty string, and buttonSave_Click only
		/// calls it after checking the length.
		/// </summary>
		private bool HasFirstChar(string inString, string inChar)
		{
			if(0 == String.Compare(inChar, inString.Substring(0,1), true))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Validates the options, fills m_saveSetting, scans for targets through CheckProc, starts
		/// DecryptoProc and closes the dialog; any failed check shows a message and returns with
		/// the dialog still open. The settings must be complete before the first worker starts,
		/// because AddToTarget and CheckProc read them from the pool thread.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			string str = textAddString.Text;
#region オプションチェック
			// The add string is checked only when it will be used and is non-empty; an empty
			// string passes and leaves the names unchanged.
			if(!radioFileNoModify.Checked && 0 != str.Length)
			{
				// These are the characters Windows does not allow in file names; any one of them
				// rejects the string.
				if(-1 != str.IndexOf('\\') ||
					-1 != str.IndexOf('/') ||
					-1 != str.IndexOf(':') ||
					-1 != str.IndexOf('*') ||
					-1 != str.IndexOf('?') ||
					-1 != str.IndexOf('"') ||
					-1 != str.IndexOf('<') ||
					-1 != str.IndexOf('>') ||
					-1 != str.IndexOf('|'))
				{
					//Warning 3
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_HasInvalidFileName);
					return;
				}

				// Only a prefix is checked: with index 0 the string becomes the start of every new
				// file name, so a leading space or dot would begin the name.
				if(comboAddLocation.SelectedIndex == 0)
				{
					if(this.HasFirstChar(str, " ") || this.HasFirstChar(str, "."))
					{
						//Warning 4
						MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_TopCharInvalid);
						return;
					}
				}
			}

			string targetFolder;
			if(radioTgtSpecFolder.Checked)
			{
				targetFolder = textTarget.Text;
				// The target folder must exist and pass IsFolderCanBeSet, the same tests used for
				// a destination.
				if (Directory.Exists(targetFolder) == false || IsFolderCanBeSet(targetFolder) == false) {
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoTargetFile);
					return;
				}
			}
#endregion
			string saveFolder = null;
			if(radioDstSpecFolder.Checked)
			{
				saveFolder = textDst.Text;
				// A chosen destination must exist and pass the write tests; in the original-folder
				// case each file's folder is tested later in CheckProc.
				if (Directory.Exists(saveFolder) == false || IsFolderCanBeSet(saveFolder) == false) {
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_InvalidSaveFolder);
					return;
				}

				m_saveSetting.pathMethod = SavePathMethod.kSavePathMethod_SpecificFolder;
				m_saveSetting.specificFolder = saveFolder;
			}
			else
			{
				m_saveSetting.pathMethod = SavePathMethod.kSavePathMethod_SameFolder;
			}

			if(radioFileNoModify.Checked)
			{
				m_saveSetting.filenameMethod = FileNameChangeMethod.kFNameChangeMethod_No;
			}
			else
			{
				m_saveSetting.filenameMethod = FileNameChangeMethod.kFNameChangeMethod_AddStrings;
			}

			// The direction is stored even when names are kept; DecryptoFilePath then ignores it.
			int comboListIndex = comboAddLocation.SelectedIndex;
			if(comboListIndex == 0)
			{
				m_saveSetting.direction = AddDirection.kAddDirection_Forward;
			}
			else
			{
				m_saveSetting.direction = AddDirection.kAddDirection_Backward;
			}

			m_saveSetting.addString = textAddString.Text;

			if(checkOverWrite.Checked)
			{
				m_saveSetting.bOverWrite = true;
			}
			else
			{
				m_saveSetting.bOverWrite = false;
			}

			// Both lists are emptied so that a second Save in the same dialog starts a fresh scan.
			m_targetArray.Clear();
			m_targetSaveArray.Clear();

			// CheckProc runs on a thread pool thread through the delegate's BeginInvoke; the
			// form's handle is passed so the static method can find this instance with
			// Control.FromHandle.
			ThreadDelegate _d = new ThreadDelegate(SaveForm.CheckProc);
			_d.BeginInvoke(this.Handle, null, null);

			// The wait form is assigned on the UI thread before CheckProc's closing call, which is
			// posted back to this thread, can run, so currentCheckCallBack finds it set. The
			// target count below is read once ShowToCenter returns.
			m_WaitForm = new WaitForm();
			m_WaitForm.ShowToCenter();

			if(m_targetArray.Count == 0)
			{
				// With no targets left, the message separates a scan that dropped files because
				// their own folders failed the write tests from one that found nothing
				// decryptable.
				if(HasSaveTargetIsInvalid)
				{
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_InvalidSaveFolder);
				}
				else
				{
					MyErrorMessage.ShowAppErrorMessage(MyErrorMessage.ApplicationError.kAppError_NoTargetFile);
				}
				return;
			}

			// The progress form is sized to the number of files; DecryptoProc reports file numbers
			// from 1 up to that count.
			m_hProgressForm.InitializeProgress(
				LocalizeString.String_DecryptoAndSave,
				LocalizeString.String_ProgressDecryptoCount,
				m_targetArray.Count);

			// DecryptoProc also runs on the pool and finds the form through its handle; the dialog
			// closes right after, while progress goes on in the progress form.
			ThreadDelegate _d1 = new ThreadDelegate(SaveForm.DecryptoProc);
			_d1.BeginInvoke(this.Handle, null, null);

			m_hProgressForm.ShowToCenter();

			Close();
		}

		/// <summary>
		/// Set by CheckProc when, in same-folder mode, a decryptable file was dropped because its
		/// folder failed IsFolderCanBeSet; reset at the start of each scan.
		/// </summary>
		public bool HasSaveTargetIsInvalid
		{
			get { return m_HasSaveTargetIsInvalid; }
			set { m_HasSaveTargetIsInvalid = value; }
		}
		private bool m_HasSaveTargetIsInvalid = false;

		/// <summary>
		/// Destination mode chosen in the last Save; CheckProc uses it to decide whether each
		/// file's own folder must be tested.
		/// </summary>
		public SavePathMethod PathMethod
		{
			get { return m_saveSetting.pathMethod; }
		}

		/// <summary>
		/// Builds the candidate list on a worker thread from the selected or all thumbnails of
		/// MainController, or from the JPG and CR2 files directly inside the target folder. Each
		/// candidate that MainController reports as decryptable goes through AddToTarget. In
		/// same-folder mode, a file whose folder fails IsFolderCanBeSet is skipped instead and
		/// flags HasSaveTargetIsInvalid. At the end it posts the closing of the wait form.
		/// </summary>
		private static void CheckProc(IntPtr inContext)
		{
			SaveForm _form = System.Windows.Forms.Control.FromHandle(inContext) as SaveForm;
			_form.HasSaveTargetIsInvalid = false;

			MainController mainController = MainController.Instance;
			List<string> _targetArray = new List<string>();
			if(_form.radioTgtSelected.Checked)
			{
				_targetArray = mainController.SelectedThumbnailArray();
			}
			else if(_form.radioTgtOpened.Checked)
			{
				_targetArray = mainController.AllThumbnailArray();
			}
			else if(_form.radioTgtSpecFolder.Checked)
			{
				string targetFolder = _form.textTarget.Text;
				if(Directory.Exists(targetFolder))
				{
					// Directory.GetFiles with a pattern and no option searches only the top level;
					// the extension test ignores case, so a.jpg and B.Cr2 are taken while c.jpeg
					// is not.
					foreach(string _FileName in Directory.GetFiles(targetFolder, "*.*"))
					{
						string str = Path.GetExtension(_FileName);
						if(0 == string.Compare(str, ".JPG", true) || 0 == string.Compare(str, ".CR2", true))
						{
							_targetArray.Add(_FileName);
						}
					}
				}
			}

			for (int index = 0; index < _targetArray.Count; index++)
			{
				if (mainController.CheckDecryptable(_targetArray[index]))
				{
					if (_form.PathMethod == SaveForm.SavePathMethod.kSavePathMethod_SameFolder)
					{
						// 処理対象画像と同一フォルダへの書き込みとなるのでOSのアクセス権を確認する
						string saveFolder = Path.GetDirectoryName(_targetArray[index]);
						// The folder is tested again for every file, even when several files share
						// one folder.
						if (IsFolderCanBeSet(saveFolder))
						{
							_form.AddToTarget(_targetArray[index]);
						}
						else
						{
							// OS権限により不指定とした場合は、全指定不可対象かを識別する
							_form.HasSaveTargetIsInvalid = true;
						}
					}
					else
					{
						// 書き出し先を指定しているので、ここでチェックしない
						_form.AddToTarget(_targetArray[index]);
					}
				}
			}
			// Called with null as sender; the callback re-posts itself to the UI thread to close
			// the wait form.
			_form.currentCheckCallBack(null);
		}

		/// <summary>
		/// Closes the wait form on the UI thread; from another thread it posts itself with
		/// BeginInvoke and returns at once. Both paths return true, so the value carries no result.
		/// </summary>
		private bool currentCheckCallBack(object sender)
		{
			if (this.InvokeRequired)
			{
				currentCheckCallBackDelegate _call = new currentCheckCallBackDelegate(currentCheckCallBack);
				object[] _parm = new object[1] { sender };
				this.BeginInvoke(_call, _parm);

				return true;
			}

			m_WaitForm.Close();

			return true;
		}

		/// <summary>
		/// Builds the original and save paths for one index. The folder comes from the path method
		/// and the name from the file-name method and direction; when the file exists and
		/// overwriting is off, a numbered name is used. Example: C:\img\A.JPG with add string "_x"
		/// after the name, in the original folder, gives C:\img\A_x.JPG; if that exists,
		/// C:\img\A_x(1).JPG, then (2), until a free name is found. It also sets m_savePath.
		/// </summary>
		public void DecryptoFilePath(int index, out string outOrgFullPath, out string outSaveFullPath )
		{
			string _orgFullPath = m_targetArray[index];

			string folder = Path.GetDirectoryName(_orgFullPath);
			// The extension keeps the case of the original, so A.jpg is saved with .jpg.
			string baseName = Path.GetFileNameWithoutExtension(_orgFullPath);
			string extension = Path.GetExtension(_orgFullPath);

			switch(m_saveSetting.pathMethod)
			{
				case SaveForm.SavePathMethod.kSavePathMethod_SameFolder:
					m_savePath = folder;
					break;
				case SaveForm.SavePathMethod.kSavePathMethod_SpecificFolder:
				// Any value other than the same-folder one, the default included, uses the chosen
				// folder.
				default:
					m_savePath = m_saveSetting.specificFolder;
					break;
			}

			string fileName;
			switch(m_saveSetting.filenameMethod)
			{
				case SaveForm.FileNameChangeMethod.kFNameChangeMethod_No:
					fileName = baseName + extension;
					break;
				case SaveForm.FileNameChangeMethod.kFNameChangeMethod_AddStrings:
				default:
					switch(m_saveSetting.direction)
					{
						case SaveForm.AddDirection.kAddDirection_Forward:
							fileName = m_saveSetting.addString + baseName + extension;
							break;
						case SaveForm.AddDirection.kAddDirection_Backward:
						default:
							fileName = baseName + m_saveSetting.addString + extension;
							break;
					}
					break;
			}

			string outFullPath = m_savePath + Path.DirectorySeparatorChar + fileName;
			// The existence check runs when the path is built, which DecryptoProc does right
			// before each write, so a file saved earlier in the same run already counts as
			// existing and the next one with the same name gets a number.
			if(File.Exists(outFullPath) && !m_saveSetting.bOverWrite)
			{
				//ファイル名を修正する
				string dirStr = Path.GetDirectoryName(outFullPath);
				string nameStr = Path.GetFileNameWithoutExtension(outFullPath);
				string extStr = Path.GetExtension(outFullPath);

				string basePath = dirStr + Path.DirectorySeparatorChar + nameStr;
				int nCnt = 1;
				while(true)
				{
					// The counter starts at 1 and rises until a name is free; the number in
					// parentheses goes between the name and the extension.
					string strExt = string.Format("({0})", nCnt);
					outFullPath = basePath + strExt + extStr;
					if(false == File.Exists(outFullPath))
					{
						break;
					}
					++nCnt;
				}
			}

			outOrgFullPath = _orgFullPath;
			outSaveFullPath = outFullPath;
		}

		/// <summary>
		/// 上位クラスのSecCard(DLL).Decription(IntPtr srcStream, EDSSecObject secObject, IntPtr dstStream)
		/// </summary>
		/// <param name="srcStream"></param>
		/// <param name="dstStream"></param>
		/// <returns></returns>
		public uint Decrypto(IntPtr srcStream, IntPtr dstStream)
		{
			// Decrypts the whole secured object from srcStream into dstStream through the card
			// device; DecryptoProc treats 0 as success and stops the run on any other value.
			return m_cardDevice.Decription(srcStream, EDSDK.EdsSecObject.kEdsSecObject_All, dstStream);
		}

		private bool IsProcessCanceled()
		{
			// Read by DecryptoProc after each file.
			return m_cancelProgress;
		}

		private void onCancelProgress(Object sender, EventArgs e)
		{
			// Raised by the progress form's cancel; it only sets the flag, and the worker and the
			// DLL callback act on it.
			m_cancelProgress = true;
		}

		private void callbackAfterDecrypto(int numerator, int denominator, string orgPath, string savePath)
		{
			// Runs on the UI thread after each file. When the save path equals the original
			// ignoring case, the image was overwritten in place and its thumbnail is rebuilt.
			// Example: same folder, no name change and overwrite on give equal paths; with
			// overwrite off a numbered name differs and no refresh is done. When numerator reaches
			// denominator, such as 3 of 3, the progress form is hidden.
			if (this.InvokeRequired)
			{
				callbackAfterDecryptoDelegate _call = new callbackAfterDecryptoDelegate(callbackAfterDecrypto);
				object[] _parm = new object[4] { numerator, denominator, orgPath, savePath };
				this.BeginInvoke(_call, _parm);
				return;
			}

			if (0 == string.Compare(orgPath, savePath, true))
			{
				m_mainController.InitializeThumbnail(savePath);
			}

			m_hProgressForm.SetPageProgress(numerator, denominator);

			if (numerator == denominator)
			{
				m_hProgressForm.DelayHide();
			}
		}

		private void callbackBeforeDecrypto(string orgFullPath, string saveFullPath)
		{
			if (this.InvokeRequired)
			{
				callbackBeforeDecryptoDelegate d = new callbackBeforeDecryptoDelegate(callbackBeforeDecrypto);
				object[] _parm = new object[2] { orgFullPath, saveFullPath };
				this.BeginInvoke(d, _parm);
				return;
			}

			// Only the file name part of the save path is shown for the file about to be written.
			m_hProgressForm.SetCurrentString(Path.GetFileName(saveFullPath));
			m_hProgressForm.Invalidate();
		}

		private void callbackCancelProcess(uint error)
		{
			// Ends a run that was cancelled or failed. It hides the progress form, shows the SDK
			// error for a nonzero code, and clears the cancel flag so the next run starts
			// uncancelled. A cancel noticed after a file that succeeded arrives with code 0 and
			// shows no message.
			if (this.InvokeRequired)
			{
				callbackCancelProcessDelegate _call = new callbackCancelProcessDelegate(callbackCancelProcess);
				object[] _parm = new object[1] { error };
				this.BeginInvoke(_call, _parm);
				return;
			}

			m_hProgressForm.DelayHide();

			if (error != 0)
			{
				MyErrorMessage.ShowSDKErrorMessage(error);
			}

			m_cancelProgress = false;
		}

		private void callbackCancelProcessWithAppError(MyErrorMessage.ApplicationError error)
		{
			// Like callbackCancelProcess, but for an application error found before decryption,
			// such as too little free space; the message is shown before the progress form is
			// hidden.
			if (this.InvokeRequired)
			{
				callbackCancelProcessWithAppErrorDelegate _call
					= new callbackCancelProcessWithAppErrorDelegate(callbackCancelProcessWithAppError);
				object[] _parm = new object[1] { error };
				this.BeginInvoke(_call, _parm);
				return;
			}

			MyErrorMessage.ShowAppErrorMessage(error);

			m_hProgressForm.DelayHide();

			m_cancelProgress = false;
		}

		private bool canSaveFile(string srcFileName, string destPath)
		{
			// True only when the source file's size is strictly less than the free space on the
			// destination's drive. Example: a 25 MB file with exactly 25 MB free fails.
			System.IO.FileInfo fi = new System.IO.FileInfo(srcFileName);
			System.IO.DriveInfo di = new System.IO.DriveInfo(destPath);

			return (fi.Length < di.AvailableFreeSpace);
		}

		private static void DecryptoProc(IntPtr inContext)
		{
			// Runs on a worker thread and handles the target list in order. For each file it
			// builds the paths, reports the name and checks free space. It then decrypts the
			// source into a memory stream, writes that stream to the save path and reports
			// progress, stopping on cancel or error. Each SDK step runs only while err is 0, so
			// the first failure skips the rest for that file, and each handle that was created is
			// still released.
			SaveForm _form = System.Windows.Forms.Control.FromHandle(inContext) as SaveForm;

			bool _canceled = false;
			string _orgFullPath, _saveFullPath;
			// The count is read once, before the loop.
			int _count = _form.GetListCount();
			for(int index = 0; index < _count; index++)
			{
				_form.DecryptoFilePath(index, out _orgFullPath, out _saveFullPath);

				_form.callbackBeforeDecrypto(_orgFullPath, _saveFullPath);

				// Stops the whole run before the file is touched when space is short, through the
				// app-error callback, which also clears the cancel flag.
				if (_form.canSaveFile(_orgFullPath, _form.SavePath()) == false)
				{
					_form.callbackCancelProcessWithAppError(MyErrorMessage.ApplicationError.kAppError_NoCapacityInFolder);
					return;
				}

				uint err = 0;
				IntPtr _orgStream = IntPtr.Zero;
				if (err == 0) err = LibraryCom.EdsCreateFileStream(
					_orgFullPath,
					EDSDKOriginal.EdsFileCreateDisposition.OpenExisting,
					EDSDKOriginal.EdsAccess.Read,
					out _orgStream);

				IntPtr _memStream = IntPtr.Zero;
				// A memory stream created with an initial size of 0 receives the decrypted data.
				if (err == 0) err = LibraryCom.EdsCreateMemoryStream(0, out _memStream);

				if (err == 0) err = _form.Decrypto(_orgStream, _memStream);

				// The source is released as soon as decryption returns, whether it succeeded or
				// not.
				if (_orgStream != IntPtr.Zero) LibraryCom.EdsRelease(_orgStream);

				IntPtr _svStream = IntPtr.Zero;
				// CreateAlways replaces an existing file, which happens only with overwriting on,
				// since DecryptoFilePath otherwise chose a free name.
				if (err == 0) err = LibraryCom.EdsCreateFileStream(
					_saveFullPath,
					EDSDKOriginal.EdsFileCreateDisposition.CreateAlways,
					EDSDKOriginal.EdsAccess.Write,
					out _svStream);

				uint _length = 0;
				uint _rwSize;
				IntPtr _ptr = IntPtr.Zero;
				// Seeking to the end and reading the length gives the number of decrypted bytes;
				// the write then copies that many bytes from the stream's buffer pointer in one
				// call.
				if (err == 0) err = LibraryCom.EdsSeek(
					_memStream, 0, EDSDKOriginal.EdsSeekOrigin.End);
				if (err == 0) err = LibraryCom.EdsGetLength(
					_memStream, out _length);
				if (err == 0) err = LibraryCom.EdsGetPointer(
					_memStream, out _ptr);
				if (err == 0) err = LibraryCom.EdsWrite(
					_svStream, _length, _ptr, out _rwSize);

				if (_memStream != IntPtr.Zero) LibraryCom.EdsRelease(_memStream);
				if (_svStream != IntPtr.Zero) LibraryCom.EdsRelease(_svStream);

				// Progress is reported even for a file that failed, before the check below ends
				// the run.
				_form.callbackAfterDecrypto(
					index + 1, _count, _orgFullPath, _saveFullPath);

				// Cancel is checked after the current file has been written and reported. A cancel
				// during the decryption stops the DLL, and the file is then not written, so none is
				// ever left half written.
				_canceled = _form.IsProcessCanceled();
				// Either a cancel or a nonzero error ends the loop through callbackCancelProcess;
				// after the last file with neither, the loop just ends, and callbackAfterDecrypto
				// has already hidden the progress form.
				if (_canceled || err != 0)
				{
					_form.callbackCancelProcess(err);
					return;
				}
			}

		}

		/// <summary>
		/// Plain holder for the options captured from the dialog in buttonSave_Click; none of its
		/// members validates its value.
		/// </summary>
		private class SaveSettingInfo
		{
			public SavePathMethod pathMethod;
			public string specificFolder;
			public FileNameChangeMethod filenameMethod;
			public bool bOverWrite;
			public AddDirection direction;
			public string addString;
		}

		/// <summary>
		/// Where to save: beside the original or in specificFolder.
		/// </summary>
		public enum SavePathMethod : uint {
			kSavePathMethod_SameFolder			= 0,
			kSavePathMethod_SpecificFolder		= 1
		};

		/// <summary>
		/// Whether names are kept or receive addString.
		/// </summary>
		public enum FileNameChangeMethod : uint {
			kFNameChangeMethod_No				= 0,
			kFNameChangeMethod_AddStrings		= 1
		};

		/// <summary>
		/// Forward puts addString before the base name; Backward puts it after the base name and
		/// before the extension.
		/// </summary>
		public enum AddDirection : uint {
			kAddDirection_Forward				= 0,
			kAddDirection_Backward				= 1
		};

		/// <summary>
		/// Last combo index written to the bound label; starts at 0, the index the constructor
		/// selects unless the saved code is "2".
		/// </summary>
		private int m_comboAddLocationIdx;

		/// <summary>
		/// P/Invoke declarations and Windows message and flag constants; this form calls
		/// GetTempFileName, SHGetSpecialFolderLocation, SHGetPathFromIDList and SHGetFileInfo from
		/// it.
		/// </summary>
		internal class Win32API
		{
			public const int MAX_PATH = 260;
			public const int IDOK = 1;
			public const int IDCANCEL = 2;
			public const int IDNEWFOLDER = 14150;
			public const int WM_COMMAND = 0x0111;
			public const int WM_SETFOCUS = 0x0007;
			public const int WM_INITDIALOG = 0x0110;
			public const int WM_LBUTTONDOWN = 0x0201;
			public const int WM_RBUTTONDOWN = 0x0204;
			public const int WM_MOVE = 3;
			public const int WM_NOTIFY = 0x004E;
			public const int LB_ADDSTRING = 0x0180;
			public const int LB_GETSEL = 0x0187;
			public const int LB_SETHORIZONTALEXTENT = 0x0194;
			public const int LB_RESETCONTENT = 0x0184;
			public const int LB_GETCOUNT = 0x018B;
			public const int LB_SETCURSEL = 0x0186;
			public const int LB_GETCURSEL = 0x0188;
			public const int LB_GETTEXT = 0x0189;
			public const int LB_GETTEXTLEN = 0x018A;
			public const int LB_FINDSTRING = 0x018F;
			public const int LB_ERR = -1;
			public const uint TCN_FIRST = (unchecked((uint)-550));
			public const uint TCN_SELCHANGE = (unchecked((uint)-551));
			public const uint TCM_FIRST = 0x1300;
			public const uint TCM_GETCURSEL = (TCM_FIRST + 11);
			public const uint TCM_INSERTITEM = (TCM_FIRST + 7);
			public const uint TCIF_TEXT = 0x0001;
			public const int DRIVE_UNKNOWN = 0;
			public const int DRIVE_NO_ROOT_DIR = 1;
			public const int DRIVE_REMOVABLE = 2;
			public const int DRIVE_FIXED = 3;
			public const int DRIVE_REMOTE = 4;
			public const int DRIVE_CDROM = 5;
			public const int DRIVE_RAMDISK = 6;
			/// <summary>
			/// CSIDL value of the NetHood folder, passed to SHGetSpecialFolderLocation in
			/// IsFolderCanBeSet.
			/// </summary>
			public const int FOLDER_NETHOOD = 19;

			[DllImport("User32.DLL")]
			public static extern IntPtr GetActiveWindow();
			[DllImport("User32")]
			public static extern IntPtr GetParent(IntPtr hWnd);
			[DllImport("User32")]
			public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
			[DllImport("User32", CharSet = CharSet.Auto)]
			public static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);
			[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
			public static extern int GetDriveType([MarshalAs(UnmanagedType.LPTStr)]string drive);
			/// <summary>
			/// Declared with ANSI string marshaling; the caller must give tempFileName room for
			/// MAX_PATH characters, which IsFolderCanBeSet does.
			/// </summary>
			[DllImport("kernel32.dll")]
			public static extern uint GetTempFileName([MarshalAs(UnmanagedType.LPStr)]string pathName,
				[MarshalAs(UnmanagedType.LPStr)]string prefix,
				uint unique,
				[MarshalAs(UnmanagedType.LPStr), Out]StringBuilder tempFileName);

			[DllImport("User32", CharSet = CharSet.Auto)]
			public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
			[DllImport("User32", CharSet = CharSet.Auto)]
			public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, ref TC_ITEM pitem);
			[DllImport("User32", CharSet = CharSet.Auto)]
			public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, [MarshalAs(UnmanagedType.LPTStr)]string lParam);
			[DllImport("User32", CharSet = CharSet.Auto)]
			public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder lParam);

			/// <summary>
			/// Tab control item passed by reference to SendMessage with TCM_INSERTITEM; mask
			/// selects which fields the control reads, such as TCIF_TEXT for pszText.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			public struct TC_ITEM
			{
				public uint mask;
				public uint lpReserved1;
				public uint lpReserved2;
				[MarshalAs(UnmanagedType.LPStr)]
				public string pszText;
				public int cchTextMax;
				public int iImage;
				public uint lParam;

			}

			/// <summary>
			/// Shell32 declarations for folder browsing, special folder lookup and file
			/// information.
			/// </summary>
			public class Shell32
			{
				public const int BFFM_INITIALIZED = 1;
				public const int BFFM_SELCHANGED = 2;
				public const int BFFM_VALIDATEFAILEDA = 3;
				public const int BFFM_VALIDATEFAILEDW = 4;
				public const int BFFM_IUNKNOWN = 5;
				public const int BFFM_SETSELECTIONW = (0x0400 + 103);
				public const int SHGFI_ICONLOCATION = 0x1000;

				public delegate int BFFCALLBACK(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData);

				/// <summary>
				/// Argument block for SHBrowseForFolder; the BFFCALLBACK in lpfn must stay
				/// referenced while the dialog runs, because the marshaled function pointer does
				/// not keep the delegate alive.
				/// </summary>
				[StructLayout(LayoutKind.Sequential, Pack = 8)]
				public struct BROWSEINFO
				{
					public IntPtr hwndOwner;
					public IntPtr pidlRoot;
					public IntPtr pszDisplayName;
					[MarshalAs(UnmanagedType.LPTStr)]
					public string lpszTitle;
					public int ulFlags;
					[MarshalAs(UnmanagedType.FunctionPtr)]
	
					public BFFCALLBACK lpfn;
					public IntPtr lParam;
					public int iImage;
				}
				// Browsing for directory.
				[Flags]
				public enum BffStyles
				{
					/// <summary>
					/// Flags combine with a bitwise or, for example RestrictToFilesystem |
					/// NewDialogStyle gives 0x0041, and go into BROWSEINFO.ulFlags.
					/// </summary>
					RestrictToFilesystem = 0x0001,
					RestrictToDomain = 0x0002,
					RestrictToSubfolders = 0x0008,
					ShowTextBox = 0x0010,
					ValidateSelection = 0x0020,
					NewDialogStyle = 0x0040,
					BrowseForComputer = 0x1000,
					BrowseForPrinter = 0x2000,
					BrowseForEverything = 0x4000,
				}

				[DllImport("Shell32.DLL")]
				public static extern int SHGetMalloc(out IMalloc ppMalloc);
				[DllImport("Shell32.DLL")]
				public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);
				[DllImport("Shell32.DLL")]
				public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder Path);

				[DllImport("Shell32.DLL", CharSet = CharSet.Auto)]
				public static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

				/// <summary>
				/// Output of SHGetFileInfo; with SHGFI_ICONLOCATION, IsFolderCanBeSet reads iIcon
				/// from it.
				/// </summary>
				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
				public struct SHFILEINFO
				{
					public IntPtr hIcon;
					public int iIcon;
					public uint dwAttribute;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
					public string szDisplayName;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
					public string szTypeName;
				};

				[DllImport("shell32.dll")]
				public static extern IntPtr SHGetFileInfo(
					[MarshalAs(UnmanagedType.LPStr)]string pszPath,
					uint dwFileAttributes,
					out SHFILEINFO psfi,
					uint cbFileInfo,
					uint uFlags);
			}//class SaveForm.Win32API.Shell32

			/// <summary>
			/// The COM allocator interface that SHGetMalloc returns; PreserveSig keeps each
			/// method's raw return value instead of turning HRESULTs into exceptions.
			/// </summary>
			[ComImport(), Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			public interface IMalloc
			{
				[PreserveSig]
				IntPtr Alloc([In]int cb);
				[PreserveSig]
				IntPtr Realloc([In]IntPtr pv, [In]int cb);
				[PreserveSig]
				void Free([In]IntPtr pv);
				[PreserveSig]
				int GetSize([In]IntPtr pv);
				[PreserveSig]
				int DidAlloc(IntPtr pv);
				[PreserveSig]
				void HeapMinimize();
			}
		}//class SaveForm.Win32API

		/// <summary>
		/// Works out which file system rights a Windows identity has on a path, reading its access
		/// rules once in the constructor. Each right has a deny flag and an allow flag, set from
		/// rules that name the user's SID or one of its group SIDs. The matching can method grants
		/// the right only when it is allowed and not denied.
		/// </summary>
		public class UserFileAccessRights
		{

			private string path;
			/// <summary>
			/// The identity whose rights are computed; the one-argument constructor uses the
			/// current Windows user.
			/// </summary>
			private WindowsIdentity principal;

			private bool denyAppendData;
			private bool denyChangePermissions;
			private bool denyCreateDirectories;
			private bool denyCreateFiles;
			private bool denyDelete;
			private bool denyDeleteSubdirectoriesAndFiles;
			private bool denyExecuteFile;
			private bool denyFullControl;
			private bool denyListDirectory;
			private bool denyModify;
			private bool denyRead;
			private bool denyReadAndExecute;
			private bool denyReadAttributes;
			private bool denyReadData;
			private bool denyReadExtendedAttributes;
			private bool denyReadPermissions;
			private bool denySynchronize;
			private bool denyTakeOwnership;
			private bool denyTraverse;
			private bool denyWrite;
			private bool denyWriteAttributes;
			private bool denyWriteData;
			private bool denyWriteExtendedAttributes;

			private bool allowAppendData;
			private bool allowChangePermissions;
			private bool allowCreateDirectories;
			private bool allowCreateFiles;
			private bool allowDelete;
			private bool allowDeleteSubdirectoriesAndFiles;
			private bool allowExecuteFile;
			private bool allowFullControl;
			private bool allowListDirectory;
			private bool allowModify;
			private bool allowRead;
			private bool allowReadAndExecute;
			private bool allowReadAttributes;
			private bool allowReadData;
			private bool allowReadExtendedAttributes;
			private bool allowReadPermissions;
			private bool allowSynchronize;
			private bool allowTakeOwnership;
			private bool allowTraverse;
			private bool allowWrite;
			private bool allowWriteAttributes;
			private bool allowWriteData;
			private bool allowWriteExtendedAttributes;

			/// <summary>
			/// Deny wins: a right allowed by a group rule is still refused by a deny rule on the
			/// user or another group.
			/// </summary>
			public bool canAppendData() { return !denyAppendData && allowAppendData; }
			public bool canChangePermissions() { return !denyChangePermissions && allowChangePermissions; }
			public bool canCreateDirectories() { return !denyCreateDirectories && allowCreateDirectories; }
			public bool canCreateFiles() { return !denyCreateFiles && allowCreateFiles; }
			public bool canDelete() { return !denyDelete && allowDelete; }
			public bool canDeleteSubdirectoriesAndFiles() { return !denyDeleteSubdirectoriesAndFiles && allowDeleteSubdirectoriesAndFiles; }
			public bool canExecuteFile() { return !denyExecuteFile && allowExecuteFile; }
			public bool canFullControl() { return !denyFullControl && allowFullControl; }
			public bool canListDirectory() { return !denyListDirectory && allowListDirectory; }
			public bool canModify() { return !denyModify && allowModify; }
			public bool canRead() { return !denyRead && allowRead; }
			public bool canReadAndExecute() { return !denyReadAndExecute && allowReadAndExecute; }
			public bool canReadAttributes() { return !denyReadAttributes && allowReadAttributes; }
			public bool canReadData() { return !denyReadData && allowReadData; }
			public bool canReadExtendedAttributes() { return !denyReadExtendedAttributes && allowReadExtendedAttributes; }
			public bool canReadPermissions() { return !denyReadPermissions && allowReadPermissions; }
			public bool canSynchronize() { return !denySynchronize && allowSynchronize; }
			public bool canTakeOwnership() { return !denyTakeOwnership && allowTakeOwnership; }
			public bool canTraverse() { return !denyTraverse && allowTraverse; }
			public bool canWrite() { return !denyWrite && allowWrite; }
			public bool canWriteAttributes() { return !denyWriteAttributes && allowWriteAttributes; }
			public bool canWriteData() { return !denyWriteData && allowWriteData; }
			public bool canWriteExtendedAttributes() { return !denyWriteExtendedAttributes && allowWriteExtendedAttributes; }


			public WindowsIdentity WinIdentity
			{
				get { return this.principal; }
			}

			public string Path
			{
				get { return this.path; }
			}

			public UserFileAccessRights(string path)
				: this(path, WindowsIdentity.GetCurrent())
			{
			}

			public UserFileAccessRights(string path, WindowsIdentity principal)
			{
				this.path = path;
				this.principal = principal;
				// An exception while reading the rules leaves the remaining flags as they stand;
				// if it happens before any match, every can method returns false and
				// IsFolderCanBeSet refuses the folder.
				try
				{
					FileInfo f = new FileInfo(path);
					// Both explicit and inherited rules are read, with identities given as SIDs so
					// they compare against the user's and the groups' SIDs.
					AuthorizationRuleCollection rules = f.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
					foreach (FileSystemAccessRule rule in rules)
					{
						// First pass: rules that name the user directly.
						if (this.principal.User.Equals(rule.IdentityReference))
						{
							if (AccessControlType.Deny.Equals(rule.AccessControlType))
							{
								if (contains(FileSystemRights.AppendData, rule)) denyAppendData = true;
								if (contains(FileSystemRights.ChangePermissions, rule)) denyChangePermissions = true;
								if (contains(FileSystemRights.AppendData, rule)) denyCreateDirectories = true;
								if (contains(FileSystemRights.WriteData, rule)) denyCreateFiles = true;
								if (contains(FileSystemRights.Delete, rule)) denyDelete = true;
								if (contains(FileSystemRights.DeleteSubdirectoriesAndFiles, rule)) denyDeleteSubdirectoriesAndFiles = true;
								if (contains(FileSystemRights.ExecuteFile, rule)) denyExecuteFile = true;
								if (contains(FileSystemRights.FullControl, rule)) denyFullControl = true;
								if (contains(FileSystemRights.ReadData, rule)) denyListDirectory = true;
								if (contains(FileSystemRights.Modify, rule)) denyModify = true;
								if (contains(FileSystemRights.Read, rule)) denyRead = true;
								if (contains(FileSystemRights.ReadAndExecute, rule)) denyReadAndExecute = true;
								if (contains(FileSystemRights.ReadAttributes, rule)) denyReadAttributes = true;
								if (contains(FileSystemRights.ReadData, rule)) denyReadData = true;
								if (contains(FileSystemRights.ReadExtendedAttributes, rule)) denyReadExtendedAttributes = true;
								if (contains(FileSystemRights.ReadPermissions, rule)) denyReadPermissions = true;
								if (contains(FileSystemRights.Synchronize, rule)) denySynchronize = true;
								if (contains(FileSystemRights.TakeOwnership, rule)) denyTakeOwnership = true;
								if (contains(FileSystemRights.ExecuteFile, rule)) denyTraverse = true;
								if (contains(FileSystemRights.Write, rule)) denyWrite = true;
								if (contains(FileSystemRights.WriteAttributes, rule)) denyWriteAttributes = true;
								if (contains(FileSystemRights.WriteData, rule)) denyWriteData = true;
								if (contains(FileSystemRights.WriteExtendedAttributes, rule)) denyWriteExtendedAttributes = true;
							}
							else if (AccessControlType.Allow.Equals(rule.AccessControlType))
							{
								if (contains(FileSystemRights.AppendData, rule)) allowAppendData = true;
								if (contains(FileSystemRights.ChangePermissions, rule)) allowChangePermissions = true;
								if (contains(FileSystemRights.AppendData, rule)) allowCreateDirectories = true;
								if (contains(FileSystemRights.WriteData, rule)) allowCreateFiles = true;
								if (contains(FileSystemRights.Delete, rule)) allowDelete = true;
								if (contains(FileSystemRights.DeleteSubdirectoriesAndFiles, rule)) allowDeleteSubdirectoriesAndFiles = true;
								if (contains(FileSystemRights.ExecuteFile, rule)) allowExecuteFile = true;
								if (contains(FileSystemRights.FullControl, rule)) allowFullControl = true;
								if (contains(FileSystemRights.ReadData, rule)) allowListDirectory = true;
								if (contains(FileSystemRights.Modify, rule)) allowModify = true;
								if (contains(FileSystemRights.Read, rule)) allowRead = true;
								if (contains(FileSystemRights.ReadAndExecute, rule)) allowReadAndExecute = true;
								if (contains(FileSystemRights.ReadAttributes, rule)) allowReadAttributes = true;
								if (contains(FileSystemRights.ReadData, rule)) allowReadData = true;
								if (contains(FileSystemRights.ReadExtendedAttributes, rule)) allowReadExtendedAttributes = true;
								if (contains(FileSystemRights.ReadPermissions, rule)) allowReadPermissions = true;
								if (contains(FileSystemRights.Synchronize, rule)) allowSynchronize = true;
								if (contains(FileSystemRights.TakeOwnership, rule)) allowTakeOwnership = true;
								if (contains(FileSystemRights.ExecuteFile, rule)) allowTraverse = true;
								if (contains(FileSystemRights.Write, rule)) allowWrite = true;
								if (contains(FileSystemRights.WriteAttributes, rule)) allowWriteAttributes = true;
								if (contains(FileSystemRights.WriteData, rule)) allowWriteData = true;
								if (contains(FileSystemRights.WriteExtendedAttributes, rule)) allowWriteExtendedAttributes = true;
							}
						}
					}

					// Second pass: rules that name each group the identity belongs to; flags only
					// go from false to true, so the order of the passes does not change the
					// outcome.
					foreach (IdentityReference group in this.principal.Groups)
					{
						foreach (FileSystemAccessRule rule in rules)
						{
							if (group.Equals(rule.IdentityReference))
							{
								if (AccessControlType.Deny.Equals(rule.AccessControlType))
								{
									if (contains(FileSystemRights.AppendData, rule)) denyAppendData = true;
									if (contains(FileSystemRights.ChangePermissions, rule)) denyChangePermissions = true;
									if (contains(FileSystemRights.AppendData, rule)) denyCreateDirectories = true;
									if (contains(FileSystemRights.WriteData, rule)) denyCreateFiles = true;
									if (contains(FileSystemRights.Delete, rule)) denyDelete = true;
									if (contains(FileSystemRights.DeleteSubdirectoriesAndFiles, rule)) denyDeleteSubdirectoriesAndFiles = true;
									if (contains(FileSystemRights.ExecuteFile, rule)) denyExecuteFile = true;
									if (contains(FileSystemRights.FullControl, rule)) denyFullControl = true;
									if (contains(FileSystemRights.ReadData, rule)) denyListDirectory = true;
									if (contains(FileSystemRights.Modify, rule)) denyModify = true;
									if (contains(FileSystemRights.Read, rule)) denyRead = true;
									if (contains(FileSystemRights.ReadAndExecute, rule)) denyReadAndExecute = true;
									if (contains(FileSystemRights.ReadAttributes, rule)) denyReadAttributes = true;
									if (contains(FileSystemRights.ReadData, rule)) denyReadData = true;
									if (contains(FileSystemRights.ReadExtendedAttributes, rule)) denyReadExtendedAttributes = true;
									if (contains(FileSystemRights.ReadPermissions, rule)) denyReadPermissions = true;
									if (contains(FileSystemRights.Synchronize, rule)) denySynchronize = true;
									if (contains(FileSystemRights.TakeOwnership, rule)) denyTakeOwnership = true;
									if (contains(FileSystemRights.ExecuteFile, rule)) denyTraverse = true;
									if (contains(FileSystemRights.Write, rule)) denyWrite = true;
									if (contains(FileSystemRights.WriteAttributes, rule)) denyWriteAttributes = true;
									if (contains(FileSystemRights.WriteData, rule)) denyWriteData = true;
									if (contains(FileSystemRights.WriteExtendedAttributes, rule)) denyWriteExtendedAttributes = true;
								}
								else if (AccessControlType.Allow.Equals(rule.AccessControlType))
								{
									if (contains(FileSystemRights.AppendData, rule)) allowAppendData = true;
									if (contains(FileSystemRights.ChangePermissions, rule)) allowChangePermissions = true;
									if (contains(FileSystemRights.AppendData, rule)) allowCreateDirectories = true;
									if (contains(FileSystemRights.WriteData, rule)) allowCreateFiles = true;
									if (contains(FileSystemRights.Delete, rule)) allowDelete = true;
									if (contains(FileSystemRights.DeleteSubdirectoriesAndFiles, rule)) allowDeleteSubdirectoriesAndFiles = true;
									if (contains(FileSystemRights.ExecuteFile, rule)) allowExecuteFile = true;
									if (contains(FileSystemRights.FullControl, rule)) allowFullControl = true;
									if (contains(FileSystemRights.ReadData, rule)) allowListDirectory = true;
									if (contains(FileSystemRights.Modify, rule)) allowModify = true;
									if (contains(FileSystemRights.Read, rule)) allowRead = true;
									if (contains(FileSystemRights.ReadAndExecute, rule)) allowReadAndExecute = true;
									if (contains(FileSystemRights.ReadAttributes, rule)) allowReadAttributes = true;
									if (contains(FileSystemRights.ReadData, rule)) allowReadData = true;
									if (contains(FileSystemRights.ReadExtendedAttributes, rule)) allowReadExtendedAttributes = true;
									if (contains(FileSystemRights.ReadPermissions, rule)) allowReadPermissions = true;
									if (contains(FileSystemRights.Synchronize, rule)) allowSynchronize = true;
									if (contains(FileSystemRights.TakeOwnership, rule)) allowTakeOwnership = true;
									if (contains(FileSystemRights.ExecuteFile, rule)) allowTraverse = true;
									if (contains(FileSystemRights.Write, rule)) allowWrite = true;
									if (contains(FileSystemRights.WriteAttributes, rule)) allowWriteAttributes = true;
									if (contains(FileSystemRights.WriteData, rule)) allowWriteData = true;
									if (contains(FileSystemRights.WriteExtendedAttributes, rule)) allowWriteExtendedAttributes = true;
								}
							}
						}
					}
				}
				catch (Exception)
				{
					// Ignore all errors to return default...
				}
			}

			/// <summary>
			/// Lists the path followed by every granted right with its number, each entry preceded
			/// by a comma, for display or logging.
			/// </summary>
			public override string ToString()
			{

				String s = "";
				s = s + this.Path + ":\n\n";
				if (canAppendData())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "1: AppendData\n";
				}
				if (canChangePermissions())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "2: ChangePermissions\n";
				}
				if (canCreateDirectories())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "3: CreateDirectories\n";
				}
				if (canCreateFiles())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "4: CreateFiles\n";
				}
				if (canDelete())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "5: Delete\n";
				}
				if (canDeleteSubdirectoriesAndFiles())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "6: DeleteSubdirectoriesAndFiles\n";
				}
				if (canExecuteFile())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "7: ExecuteFile\n";
				}
				if (canFullControl())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "8: FullControl\n";
				}
				if (canListDirectory())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "9: ListDirectory\n";
				}
				if (canModify())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "10: Modify\n";
				}
				if (canRead())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "11: Read\n";
				}
				if (canReadAndExecute())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "12: ReadAndExecute\n";
				}
				if (canReadAttributes())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "13: ReadAttributes\n";
				}
				if (canReadData())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "14: ReadData";
				}
				if (canReadExtendedAttributes())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "15: ReadExtendedAttributes\n";
				}
				if (canReadPermissions())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "16: ReadPermissions\n";
				}
				if (canSynchronize())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "17: Synchronize\n";
				}
				if (canTakeOwnership())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "18: TakeOwnership\n";
				}
				if (canTraverse())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "19: Traverse\n";
				}
				if (canWrite())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "20: Write\n";
				}
				if (canWriteAttributes())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "21: WriteAttributes\n";
				}
				if (canWriteData())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "22: WriteData\n";
				}
				if (canWriteExtendedAttributes())
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += ",";
					}
					s += "23: WriteExtendedAttributes\n";
				}
				if (String.IsNullOrEmpty(s))
				{
					s = "None";
				}

				return s;
			}

			/// <summary>
			/// True only when every bit of right is present in the rule. Example: a Modify rule
			/// contains ReadData and WriteData, but a rule with only ReadData does not contain
			/// Read, because Read also needs the attribute and permission read bits.
			/// </summary>
			public bool contains(FileSystemRights right, FileSystemAccessRule rule)
			{
				return (right & rule.FileSystemRights) == right;
			}
		}//class SaveForm.UserFileAccessRights

		/// <summary>
		/// Signature of the two worker procedures, started through BeginInvoke with the form's
		/// window handle.
		/// </summary>
		private delegate void ThreadDelegate(IntPtr inContext);

		/// <summary>
		/// Each callback delegate matches its method, so the method can post itself to the UI
		/// thread with Control.BeginInvoke.
		/// </summary>
		private delegate bool currentCheckCallBackDelegate(object sender);
		private delegate bool currentDecryptoProgressCallBackDelegate(object sender, DllCallBackArgs e);
		private delegate void callbackAfterDecryptoDelegate(int numerator, int denominator, string orgPath, string savePath);
		private delegate void callbackBeforeDecryptoDelegate(string orgFullPath, string saveFullPath);
		private delegate void callbackCancelProcessDelegate(uint error);
		private delegate void callbackCancelProcessWithAppErrorDelegate(MyErrorMessage.ApplicationError error);
	}//class SaveForm
}//namespace WeldaVia
