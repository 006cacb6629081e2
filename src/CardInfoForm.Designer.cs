namespace WeldaVia
{
	partial class CardInfoForm
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ColumnHeader appletID;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CardInfoForm));
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listAppletFunction = new System.Windows.Forms.ListView();
			this.appletFunction = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.label3 = new System.Windows.Forms.Label();
			this.listAppletIDVersion = new System.Windows.Forms.ListView();
			this.textCardSerial = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			appletID = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			System.Windows.Forms.ColumnHeader appletVersion = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// appletID
			// 
			resources.ApplyResources(appletID, "appletID");
			// 
			// appletVersion
			// 
			resources.ApplyResources(appletVersion, "appletVersion");
			// 
			// groupBox3
			// 
			this.groupBox3.AccessibleDescription = null;
			this.groupBox3.AccessibleName = null;
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.BackgroundImage = null;
			this.groupBox3.Font = null;
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.AccessibleDescription = null;
			this.groupBox2.AccessibleName = null;
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.BackgroundImage = null;
			this.groupBox2.Controls.Add(this.groupBox1);
			this.groupBox2.Font = null;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// listAppletFunction
			// 
			this.listAppletFunction.AccessibleDescription = null;
			this.listAppletFunction.AccessibleName = null;
			resources.ApplyResources(this.listAppletFunction, "listAppletFunction");
			this.listAppletFunction.BackgroundImage = null;
			this.listAppletFunction.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.appletFunction});
			this.listAppletFunction.Font = null;
			this.listAppletFunction.FullRowSelect = true;
			this.listAppletFunction.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listAppletFunction.MultiSelect = false;
			this.listAppletFunction.Name = "listAppletFunction";
			this.listAppletFunction.Scrollable = false;
			this.listAppletFunction.TabStop = false;
			this.listAppletFunction.UseCompatibleStateImageBehavior = false;
			this.listAppletFunction.View = System.Windows.Forms.View.Details;
			// 
			// appletFunction
			// 
			resources.ApplyResources(this.appletFunction, "appletFunction");
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label3.Name = "label3";
			// 
			// listAppletIDVersion
			// 
			this.listAppletIDVersion.AccessibleDescription = null;
			this.listAppletIDVersion.AccessibleName = null;
			resources.ApplyResources(this.listAppletIDVersion, "listAppletIDVersion");
			this.listAppletIDVersion.AutoArrange = false;
			this.listAppletIDVersion.BackgroundImage = null;
			this.listAppletIDVersion.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            appletID,
            appletVersion});
			this.listAppletIDVersion.Font = null;
			this.listAppletIDVersion.FullRowSelect = true;
			this.listAppletIDVersion.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listAppletIDVersion.MultiSelect = false;
			this.listAppletIDVersion.Name = "listAppletIDVersion";
			this.listAppletIDVersion.Scrollable = false;
			this.listAppletIDVersion.TabStop = false;
			this.listAppletIDVersion.UseCompatibleStateImageBehavior = false;
			this.listAppletIDVersion.View = System.Windows.Forms.View.Details;
			this.listAppletIDVersion.SelectedIndexChanged += new System.EventHandler(this.listAppletIDVersion_SelectedIndexChanged);
			// 
			// textCardSerial
			// 
			this.textCardSerial.AccessibleDescription = null;
			this.textCardSerial.AccessibleName = null;
			resources.ApplyResources(this.textCardSerial, "textCardSerial");
			this.textCardSerial.BackgroundImage = null;
			this.textCardSerial.Font = null;
			this.textCardSerial.Name = "textCardSerial";
			this.textCardSerial.ReadOnly = true;
			this.textCardSerial.TabStop = false;
			// 
			// button1
			// 
			this.button1.AccessibleDescription = null;
			this.button1.AccessibleName = null;
			resources.ApplyResources(this.button1, "button1");
			this.button1.BackgroundImage = null;
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Font = null;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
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
			this.label1.UseCompatibleTextRendering = true;
			// 
			// groupBox4
			// 
			this.groupBox4.AccessibleDescription = null;
			this.groupBox4.AccessibleName = null;
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.BackgroundImage = null;
			this.groupBox4.Font = null;
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// CardInfoForm
			// 
			this.AcceptButton = this.button1;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = null;
			this.CancelButton = this.button1;
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.listAppletFunction);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.listAppletIDVersion);
			this.Controls.Add(this.textCardSerial);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CardInfoForm";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.CardInfoForm_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ListView listAppletFunction;
		private System.Windows.Forms.ColumnHeader appletFunction;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListView listAppletIDVersion;
		private System.Windows.Forms.TextBox textCardSerial;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox4;
	}
}
