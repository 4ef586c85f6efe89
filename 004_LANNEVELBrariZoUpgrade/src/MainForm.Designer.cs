namespace LANNEVEL.BrariZo.Upgrade
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel linePanel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel introductionPanel;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel stopServicesPanel;
		private System.Windows.Forms.ProgressBar stopBrariZo4ProgressBar;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label stoppedLabel;
		private System.Windows.Forms.ProgressBar stopBrariZo5ProgressBar;
		private System.Windows.Forms.Label label4;
		private System.ServiceProcess.ServiceController BrariZo4ServiceController;
		private System.ServiceProcess.ServiceController BrariZo5ServiceController;
		private System.Windows.Forms.Timer StopServicesTimer;
		private System.Windows.Forms.Panel databasePanel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox tradIndexCheckBox;
		private System.Windows.Forms.Panel readyPanel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Panel progressPanel;
		private System.Windows.Forms.TextBox conversionLogTextBox;
		private System.Windows.Forms.ProgressBar conversionProgressBar;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Panel finishedPanel;
		private System.Windows.Forms.CheckBox startBrariZo5CheckBox;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckBox copyControlMessagesCheckBox;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.titlePanel = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.linePanel = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.introductionPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.nextButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.stopServicesPanel = new System.Windows.Forms.Panel();
			this.stoppedLabel = new System.Windows.Forms.Label();
			this.stopBrariZo5ProgressBar = new System.Windows.Forms.ProgressBar();
			this.label4 = new System.Windows.Forms.Label();
			this.stopBrariZo4ProgressBar = new System.Windows.Forms.ProgressBar();
			this.label3 = new System.Windows.Forms.Label();
			this.databasePanel = new System.Windows.Forms.Panel();
			this.copyControlMessagesCheckBox = new System.Windows.Forms.CheckBox();
			this.tradIndexCheckBox = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.readyPanel = new System.Windows.Forms.Panel();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.progressPanel = new System.Windows.Forms.Panel();
			this.conversionLogTextBox = new System.Windows.Forms.TextBox();
			this.conversionProgressBar = new System.Windows.Forms.ProgressBar();
			this.label8 = new System.Windows.Forms.Label();
			this.finishedPanel = new System.Windows.Forms.Panel();
			this.startBrariZo5CheckBox = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.BrariZo4ServiceController = new System.ServiceProcess.ServiceController();
			this.BrariZo5ServiceController = new System.ServiceProcess.ServiceController();
			this.StopServicesTimer = new System.Windows.Forms.Timer(this.components);
			this.titlePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.introductionPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.stopServicesPanel.SuspendLayout();
			this.databasePanel.SuspendLayout();
			this.readyPanel.SuspendLayout();
			this.progressPanel.SuspendLayout();
			this.finishedPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.BackColor = System.Drawing.Color.White;
			this.titlePanel.Controls.Add(this.pictureBox1);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Location = new System.Drawing.Point(0, 0);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(525, 57);
			this.titlePanel.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::LANNEVEL.BrariZo.Upgrade.Properties.Resources.Logo;
			this.pictureBox1.Location = new System.Drawing.Point(3, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(188, 51);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// linePanel
			// 
			this.linePanel.BackColor = System.Drawing.Color.Black;
			this.linePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.linePanel.Location = new System.Drawing.Point(0, 57);
			this.linePanel.Name = "linePanel";
			this.linePanel.Size = new System.Drawing.Size(525, 1);
			this.linePanel.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(12, 100);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(501, 41);
			this.label1.TabIndex = 2;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// introductionPanel
			// 
			this.introductionPanel.Controls.Add(this.label2);
			this.introductionPanel.Controls.Add(this.label1);
			this.introductionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.introductionPanel.Location = new System.Drawing.Point(0, 0);
			this.introductionPanel.Name = "introductionPanel";
			this.introductionPanel.Size = new System.Drawing.Size(525, 310);
			this.introductionPanel.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(12, 171);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(501, 85);
			this.label2.TabIndex = 3;
			this.label2.Text = resources.GetString("label2.Text");
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.nextButton);
			this.panel2.Controls.Add(this.backButton);
			this.panel2.Controls.Add(this.cancelButton);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 316);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(525, 52);
			this.panel2.TabIndex = 4;
			// 
			// nextButton
			// 
			this.nextButton.Location = new System.Drawing.Point(438, 17);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(75, 23);
			this.nextButton.TabIndex = 0;
			this.nextButton.Text = "Next >";
			this.nextButton.UseVisualStyleBackColor = true;
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// backButton
			// 
			this.backButton.Enabled = false;
			this.backButton.Location = new System.Drawing.Point(357, 17);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(75, 23);
			this.backButton.TabIndex = 1;
			this.backButton.Text = "< Back";
			this.backButton.UseVisualStyleBackColor = true;
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(265, 17);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.introductionPanel);
			this.panel3.Controls.Add(this.stopServicesPanel);
			this.panel3.Controls.Add(this.databasePanel);
			this.panel3.Controls.Add(this.readyPanel);
			this.panel3.Controls.Add(this.progressPanel);
			this.panel3.Controls.Add(this.finishedPanel);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 58);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(525, 310);
			this.panel3.TabIndex = 5;
			// 
			// stopServicesPanel
			// 
			this.stopServicesPanel.Controls.Add(this.stoppedLabel);
			this.stopServicesPanel.Controls.Add(this.stopBrariZo5ProgressBar);
			this.stopServicesPanel.Controls.Add(this.label4);
			this.stopServicesPanel.Controls.Add(this.stopBrariZo4ProgressBar);
			this.stopServicesPanel.Controls.Add(this.label3);
			this.stopServicesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stopServicesPanel.Location = new System.Drawing.Point(0, 0);
			this.stopServicesPanel.Name = "stopServicesPanel";
			this.stopServicesPanel.Size = new System.Drawing.Size(525, 310);
			this.stopServicesPanel.TabIndex = 4;
			this.stopServicesPanel.Visible = false;
			this.stopServicesPanel.VisibleChanged += new System.EventHandler(this.stopServicesPanel_VisibleChanged);
			// 
			// stoppedLabel
			// 
			this.stoppedLabel.AutoSize = true;
			this.stoppedLabel.Location = new System.Drawing.Point(12, 154);
			this.stoppedLabel.Name = "stoppedLabel";
			this.stoppedLabel.Size = new System.Drawing.Size(294, 13);
			this.stoppedLabel.TabIndex = 4;
			this.stoppedLabel.Text = "All required services are now stopped. Click Next to proceed.";
			this.stoppedLabel.Visible = false;
			// 
			// stopBrariZo5ProgressBar
			// 
			this.stopBrariZo5ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.stopBrariZo5ProgressBar.Location = new System.Drawing.Point(131, 106);
			this.stopBrariZo5ProgressBar.Maximum = 30;
			this.stopBrariZo5ProgressBar.Name = "stopBrariZo5ProgressBar";
			this.stopBrariZo5ProgressBar.Size = new System.Drawing.Size(382, 13);
			this.stopBrariZo5ProgressBar.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 106);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(113, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Stopping BrariZo 5...";
			// 
			// stopBrariZo4ProgressBar
			// 
			this.stopBrariZo4ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.stopBrariZo4ProgressBar.Location = new System.Drawing.Point(131, 87);
			this.stopBrariZo4ProgressBar.Maximum = 30;
			this.stopBrariZo4ProgressBar.Name = "stopBrariZo4ProgressBar";
			this.stopBrariZo4ProgressBar.Size = new System.Drawing.Size(382, 13);
			this.stopBrariZo4ProgressBar.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 87);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(113, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Stopping BrariZo 4...";
			// 
			// databasePanel
			// 
			this.databasePanel.Controls.Add(this.copyControlMessagesCheckBox);
			this.databasePanel.Controls.Add(this.tradIndexCheckBox);
			this.databasePanel.Controls.Add(this.label5);
			this.databasePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.databasePanel.Location = new System.Drawing.Point(0, 0);
			this.databasePanel.Name = "databasePanel";
			this.databasePanel.Size = new System.Drawing.Size(525, 310);
			this.databasePanel.TabIndex = 5;
			this.databasePanel.Visible = false;
			// 
			// copyControlMessagesCheckBox
			// 
			this.copyControlMessagesCheckBox.AutoSize = true;
			this.copyControlMessagesCheckBox.Location = new System.Drawing.Point(35, 193);
			this.copyControlMessagesCheckBox.Name = "copyControlMessagesCheckBox";
			this.copyControlMessagesCheckBox.Size = new System.Drawing.Size(218, 17);
			this.copyControlMessagesCheckBox.TabIndex = 2;
			this.copyControlMessagesCheckBox.Text = "Copy messages from control newsgroups";
			this.copyControlMessagesCheckBox.UseVisualStyleBackColor = true;
			// 
			// tradIndexCheckBox
			// 
			this.tradIndexCheckBox.AutoSize = true;
			this.tradIndexCheckBox.Checked = true;
			this.tradIndexCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tradIndexCheckBox.Location = new System.Drawing.Point(15, 170);
			this.tradIndexCheckBox.Name = "tradIndexCheckBox";
			this.tradIndexCheckBox.Size = new System.Drawing.Size(315, 17);
			this.tradIndexCheckBox.TabIndex = 1;
			this.tradIndexCheckBox.Text = "Copy existing messages to new file-based storage mechanism";
			this.tradIndexCheckBox.UseVisualStyleBackColor = true;
			this.tradIndexCheckBox.CheckedChanged += new System.EventHandler(this.tradIndexCheckBox_CheckedChanged);
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label5.Location = new System.Drawing.Point(12, 87);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(501, 67);
			this.label5.TabIndex = 0;
			this.label5.Text = resources.GetString("label5.Text");
			// 
			// readyPanel
			// 
			this.readyPanel.Controls.Add(this.label7);
			this.readyPanel.Controls.Add(this.label6);
			this.readyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.readyPanel.Location = new System.Drawing.Point(0, 0);
			this.readyPanel.Name = "readyPanel";
			this.readyPanel.Size = new System.Drawing.Size(525, 310);
			this.readyPanel.TabIndex = 6;
			// 
			// label7
			// 
			this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label7.Location = new System.Drawing.Point(12, 128);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(501, 39);
			this.label7.TabIndex = 1;
			this.label7.Text = "Should you wish to revert to BrariZo 4 at any point, your existing settings will be left unchanged and you will only need to restart the BrariZo 4 service to continue using it as before.";
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label6.Location = new System.Drawing.Point(12, 87);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(501, 32);
			this.label6.TabIndex = 0;
			this.label6.Text = "We are now ready to begin converting your existing BrariZo 4 settings to BrariZo 5. Click Next when you are ready to start.";
			// 
			// progressPanel
			// 
			this.progressPanel.Controls.Add(this.conversionLogTextBox);
			this.progressPanel.Controls.Add(this.conversionProgressBar);
			this.progressPanel.Controls.Add(this.label8);
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressPanel.Location = new System.Drawing.Point(0, 0);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(525, 310);
			this.progressPanel.TabIndex = 7;
			this.progressPanel.Visible = false;
			this.progressPanel.VisibleChanged += new System.EventHandler(this.progressPanel_VisibleChanged);
			// 
			// conversionLogTextBox
			// 
			this.conversionLogTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.conversionLogTextBox.Location = new System.Drawing.Point(15, 58);
			this.conversionLogTextBox.Multiline = true;
			this.conversionLogTextBox.Name = "conversionLogTextBox";
			this.conversionLogTextBox.ReadOnly = true;
			this.conversionLogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.conversionLogTextBox.Size = new System.Drawing.Size(498, 194);
			this.conversionLogTextBox.TabIndex = 2;
			// 
			// conversionProgressBar
			// 
			this.conversionProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.conversionProgressBar.Location = new System.Drawing.Point(15, 29);
			this.conversionProgressBar.Name = "conversionProgressBar";
			this.conversionProgressBar.Size = new System.Drawing.Size(498, 23);
			this.conversionProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.conversionProgressBar.TabIndex = 1;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 13);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(103, 13);
			this.label8.TabIndex = 0;
			this.label8.Text = "Conversion progress";
			// 
			// finishedPanel
			// 
			this.finishedPanel.Controls.Add(this.startBrariZo5CheckBox);
			this.finishedPanel.Controls.Add(this.label10);
			this.finishedPanel.Controls.Add(this.label9);
			this.finishedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.finishedPanel.Location = new System.Drawing.Point(0, 0);
			this.finishedPanel.Name = "finishedPanel";
			this.finishedPanel.Size = new System.Drawing.Size(525, 310);
			this.finishedPanel.TabIndex = 8;
			this.finishedPanel.Visible = false;
			this.finishedPanel.VisibleChanged += new System.EventHandler(this.finishedPanel_VisibleChanged);
			// 
			// startBrariZo5CheckBox
			// 
			this.startBrariZo5CheckBox.AutoSize = true;
			this.startBrariZo5CheckBox.Checked = true;
			this.startBrariZo5CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.startBrariZo5CheckBox.Location = new System.Drawing.Point(15, 182);
			this.startBrariZo5CheckBox.Name = "startBrariZo5CheckBox";
			this.startBrariZo5CheckBox.Size = new System.Drawing.Size(103, 17);
			this.startBrariZo5CheckBox.TabIndex = 2;
			this.startBrariZo5CheckBox.Text = "Start BrariZo 5";
			this.startBrariZo5CheckBox.UseVisualStyleBackColor = true;
			// 
			// label10
			// 
			this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label10.Location = new System.Drawing.Point(12, 128);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(501, 55);
			this.label10.TabIndex = 1;
			this.label10.Text = resources.GetString("label10.Text");
			// 
			// label9
			// 
			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label9.Location = new System.Drawing.Point(12, 87);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(501, 32);
			this.label9.TabIndex = 0;
			this.label9.Text = "The BrariZo upgrade process has now finished, and you can now start using BrariZo 5 with the same settings and data as you had set up in BrariZo 4.";
			// 
			// BrariZo4ServiceController
			// 
			this.BrariZo4ServiceController.ServiceName = "BrariZo4Svc";
			// 
			// BrariZo5ServiceController
			// 
			this.BrariZo5ServiceController.ServiceName = "BrariZo5Svc";
			// 
			// StopServicesTimer
			// 
			this.StopServicesTimer.Interval = 1000;
			this.StopServicesTimer.Tick += new System.EventHandler(this.StopServicesTimer_Tick);
			// 
			// MainForm
			// 
			this.AcceptButton = this.nextButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(525, 368);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.linePanel);
			this.Controls.Add(this.titlePanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BrariZo Upgrade";
			this.titlePanel.ResumeLayout(false);
			this.titlePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.introductionPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.stopServicesPanel.ResumeLayout(false);
			this.stopServicesPanel.PerformLayout();
			this.databasePanel.ResumeLayout(false);
			this.databasePanel.PerformLayout();
			this.readyPanel.ResumeLayout(false);
			this.progressPanel.ResumeLayout(false);
			this.progressPanel.PerformLayout();
			this.finishedPanel.ResumeLayout(false);
			this.finishedPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
