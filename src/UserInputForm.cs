using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeldaVia
{
	/// <summary>
	/// 入力ダイアログ。ラベルごとに1行の入力欄を並べる（ログイン、パスワード変更、バックアップ）
	/// </summary>
	public class UserInputForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private TextBox[] m_textBoxes;

		/// <param name="title">タイトル</param>
		/// <param name="labels">入力欄の名前</param>
		/// <param name="passwordFrom">この番号以降の入力欄は伏せ字にする</param>
		public UserInputForm(string title, string[] labels, int passwordFrom)
		{
			InitializeComponent();
			Text = title;
			m_textBoxes = new TextBox[labels.Length];
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Location = new Point(12, 15 + i * 30);
				label.Size = new Size(130, 20);
				label.Text = labels[i];
				m_textBoxes[i] = new TextBox();
				m_textBoxes[i].Location = new Point(146, 12 + i * 30);
				m_textBoxes[i].Size = new Size(180, 20);
				m_textBoxes[i].UseSystemPasswordChar = i >= passwordFrom;
				Controls.Add(label);
				Controls.Add(m_textBoxes[i]);
			}
			buttonOK.Location = new Point(150, 16 + labels.Length * 30);
			buttonCancel.Location = new Point(242, 16 + labels.Length * 30);
			ClientSize = new Size(340, 52 + labels.Length * 30);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(84, 26);
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(84, 26);
			this.buttonCancel.Text = "Cancel";
			// 
			// UserInputForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserInputForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>入力された値（ラベルの順）</summary>
		public string[] Values
		{
			get
			{
				string[] values = new string[m_textBoxes.Length];
				for (int i = 0; i < values.Length; i++) values[i] = m_textBoxes[i].Text;
				return values;
			}
		}
	}
}
