using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WeldaVia
{
	/// <summary>
	/// 画像のプレビュー。PreviewData の画像をウインドウに合わせて表示する
	/// </summary>
	public class PreviewForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;

		private PreviewData m_previewData;
		private EDSDKImage m_image;

		/// <summary>
		/// 呼び出し元は MainController.Index を表示する画像に合わせてから生成する
		/// </summary>
		public PreviewForm(PreviewData previewData)
		{
			InitializeComponent();
			m_previewData = previewData;
			m_image = MainController.Instance.Image;
			Text = Path.GetFileName(previewData.fullPath);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Black;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			// 
			// PreviewForm
			// 
			this.ClientSize = new System.Drawing.Size(800, 600);
			this.Controls.Add(this.pictureBox1);
			this.Name = "PreviewForm";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.PreviewForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void PreviewForm_Load(object sender, EventArgs e)
		{
			Bitmap bitmap = null;
			MyErrorMessage.ApplicationError error = MyErrorMessage.ApplicationError.kAppError_UnsupportedImageAndNoPreview;
			if (!File.Exists(m_previewData.fullPath))
			{
				error = MyErrorMessage.ApplicationError.kAppError_FileNotExist;
			}
			else if (m_previewData.hasEncData && !m_previewData.isDecrypted)
			{
				error = MyErrorMessage.ApplicationError.kAppError_EncryptedImageAndNoPreview;
			}
			else if (m_previewData.hasEncData)
			{
				bitmap = MainController.Instance.DecryptoPreview(m_previewData.fullPath);
			}
			else if (m_image != null)
			{
				bitmap = m_image.ViewImage(EDSDKOriginal.EdsImageSource.FullView, false, ClientSize.Width, ClientSize.Height);
			}
			// 表示するものがなければメッセージを表示して閉じる
			if (bitmap == null)
			{
				MyErrorMessage.ShowAppErrorMessage(error);
				Close();
				return;
			}
			pictureBox1.Image = bitmap;
		}
	}
}
