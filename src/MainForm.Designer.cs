namespace Rensanix.GameLauncher
{
    partial class MainForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.ClickHereToDownloadLinkLabel = new LinkLabel();
            this.StatusLabel = new Label();
            this.MainPictureBox = new PictureBox();
            this.TopPanel = new Panel();
            this.groupBox1 = new GroupBox();
            this.VersionLabel = new Label();
            this.label1 = new Label();
            this.StartButton = new Button();
            this.ProgressBar = new ProgressBar();
            this.DownloadStatusLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.MainPictureBox)).BeginInit();
            this.TopPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ClickHereToDownloadLinkLabel
            // 
            this.ClickHereToDownloadLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.ClickHereToDownloadLinkLabel.AutoSize = true;
            this.ClickHereToDownloadLinkLabel.Location = new Point(12, 918);
            this.ClickHereToDownloadLinkLabel.Name = "ClickHereToDownloadLinkLabel";
            this.ClickHereToDownloadLinkLabel.Size = new Size(49, 25);
            this.ClickHereToDownloadLinkLabel.TabIndex = 0;
            this.ClickHereToDownloadLinkLabel.TabStop = true;
            this.ClickHereToDownloadLinkLabel.Text = "Here";
            this.ClickHereToDownloadLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.ClickHereToDownloadLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.ClickHereToDownload_LinkClicked);
            // 
            // StatusLabel
            // 
            this.StatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new Point(280, 918);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new Size(169, 25);
            this.StatusLabel.TabIndex = 1;
            this.StatusLabel.Text = "Downloading 100%";
            this.StatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // MainPictureBox
            // 
            this.MainPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.MainPictureBox.Image = Properties.Resources.image;
            this.MainPictureBox.Location = new Point(12, 151);
            this.MainPictureBox.Name = "MainPictureBox";
            this.MainPictureBox.Size = new Size(1457, 756);
            this.MainPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.MainPictureBox.TabIndex = 2;
            this.MainPictureBox.TabStop = false;
            this.MainPictureBox.Click += new EventHandler(this.MainPictureBox_Click);
            // 
            // TopPanel
            // 
            this.TopPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.TopPanel.Controls.Add(this.groupBox1);
            this.TopPanel.Location = new Point(12, 12);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(1457, 133);
            this.TopPanel.TabIndex = 3;
            this.TopPanel.Paint += new PaintEventHandler(this.TopPanel_Paint);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.VersionLabel);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.StartButton);
            this.groupBox1.Location = new Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(1451, 127);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // VersionLabel
            // 
            this.VersionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.Location = new Point(15, 79);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new Size(99, 25);
            this.VersionLabel.TabIndex = 3;
            this.VersionLabel.Text = "Version 1.0";
            this.VersionLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Segoe UI", 18F);
            this.label1.Location = new Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new Size(309, 48);
            this.label1.TabIndex = 2;
            this.label1.Text = "Legends of Elumia";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // StartButton
            // 
            this.StartButton.Anchor = AnchorStyles.None;
            this.StartButton.Location = new Point(1240, 38);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new Size(205, 66);
            this.StartButton.TabIndex = 0;
            this.StartButton.Text = "Update - 2.56 GB";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new EventHandler(this.StartButton_Click);
            // 
            // ProgressBar
            // 
            this.ProgressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ProgressBar.BackColor = SystemColors.AppWorkspace;
            this.ProgressBar.Location = new Point(12, 946);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new Size(1457, 10);
            this.ProgressBar.TabIndex = 1;
            this.ProgressBar.Value = 50;
            this.ProgressBar.Visible = false;
            // 
            // DownloadStatusLabel
            // 
            this.DownloadStatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.DownloadStatusLabel.AutoSize = true;
            this.DownloadStatusLabel.Location = new Point(12, 918);
            this.DownloadStatusLabel.Name = "DownloadStatusLabel";
            this.DownloadStatusLabel.Size = new Size(272, 25);
            this.DownloadStatusLabel.TabIndex = 4;
            this.DownloadStatusLabel.Text = "Downloaded 100/150 files (65%)";
            this.DownloadStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(10F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1481, 968);
            this.Controls.Add(this.DownloadStatusLabel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.TopPanel);
            this.Controls.Add(this.MainPictureBox);
            this.Controls.Add(this.ClickHereToDownloadLinkLabel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Legends of Elumia Launcher";
            ((System.ComponentModel.ISupportInitialize)(this.MainPictureBox)).EndInit();
            this.TopPanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        public LinkLabel ClickHereToDownloadLinkLabel;
        public Label StatusLabel;
        private PictureBox MainPictureBox;
        private Panel TopPanel;
        public Label DownloadStatusLabel;
        public ProgressBar ProgressBar;
        private GroupBox groupBox1;
        public Label label1;
        public Button StartButton;
        public Label VersionLabel;
    }
}
