using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeldaVia
{
	/// <summary>
	/// 進捗ダイアログ。現在のファイルの進捗と全体の進捗を表示し、キャンセルを通知する
	/// </summary>
	public class ProgressForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelPage;
		private System.Windows.Forms.ProgressBar progressCurrent;
		private System.Windows.Forms.ProgressBar progressPage;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Timer timerHide;

		private string m_format = "{0}/{1}";
		private string m_currentString = "";

		/// <summary>
		/// キャンセルボタンが押されたときに起きるイベント
		/// </summary>
		public event EventHandler progressCanceled;

		public ProgressForm()
		{
			InitializeComponent();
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
			this.labelPage = new System.Windows.Forms.Label();
			this.progressCurrent = new System.Windows.Forms.ProgressBar();
			this.progressPage = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.timerHide = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelPage
			// 
			this.labelPage.Location = new System.Drawing.Point(12, 9);
			this.labelPage.Name = "labelPage";
			this.labelPage.Size = new System.Drawing.Size(356, 34);
			// 
			// progressCurrent
			// 
			this.progressCurrent.Location = new System.Drawing.Point(12, 48);
			this.progressCurrent.Name = "progressCurrent";
			this.progressCurrent.Size = new System.Drawing.Size(356, 18);
			// 
			// progressPage
			// 
			this.progressPage.Location = new System.Drawing.Point(12, 74);
			this.progressPage.Name = "progressPage";
			this.progressPage.Size = new System.Drawing.Size(356, 18);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(148, 102);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(84, 26);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// timerHide
			// 
			this.timerHide.Interval = 300;
			this.timerHide.Tick += new System.EventHandler(this.timerHide_Tick);
			// 
			// ProgressForm
			// 
			this.ClientSize = new System.Drawing.Size(380, 138);
			this.ControlBox = false;
			this.Controls.Add(this.labelPage);
			this.Controls.Add(this.progressCurrent);
			this.Controls.Add(this.progressPage);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 表示前の初期化
		/// </summary>
		/// <param name="title">ダイアログのタイトル</param>
		/// <param name="format">進捗文字列の書式（{0}処理数 {1}総数 {2}ファイル名）</param>
		/// <param name="count">総数</param>
		public void InitializeProgress(string title, string format, int count)
		{
			Text = title;
			m_format = format;
			m_currentString = "";
			progressCurrent.Value = 0;
			SetPageProgress(0, count);
		}

		/// <summary>
		/// 画面中央にモーダルで表示する
		/// </summary>
		public void ShowToCenter()
		{
			ShowDialog();
		}

		public void SetCurrentProgress(int percent)
		{
			progressCurrent.Value = Math.Max(0, Math.Min(100, percent));
		}

		public void SetCurrentString(string name)
		{
			m_currentString = name;
		}

		public void SetPageProgress(int numerator, int denominator)
		{
			progressPage.Maximum = Math.Max(denominator, 1);
			progressPage.Value = Math.Max(0, Math.Min(progressPage.Maximum, numerator));
			labelPage.Text = string.Format(m_format, numerator, denominator, m_currentString);
		}

		/// <summary>
		/// 少し後に閉じる
		/// </summary>
		public void DelayHide()
		{
			timerHide.Start();
		}

		private void timerHide_Tick(object sender, EventArgs e)
		{
			timerHide.Stop();
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (progressCanceled != null)
			{
				progressCanceled(this, EventArgs.Empty);
			}
		}
	}
}
