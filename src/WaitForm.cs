using System.Drawing;
using System.Windows.Forms;

namespace WeldaVia
{
	/// <summary>
	/// 処理待ちダイアログ。呼び出し元が Close するまでモーダルで表示する
	/// </summary>
	public class WaitForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;

		public WaitForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Text = "Please wait...";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// WaitForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 70);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = AssemblyInfo.AssemblyAppName;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 画面中央にモーダルで表示する
		/// </summary>
		public void ShowToCenter()
		{
			ShowDialog();
		}
	}
}
