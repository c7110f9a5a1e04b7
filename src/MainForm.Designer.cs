namespace ACEConnectorForSkype
    {
    partial class MainForm
        {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox tbErrors;
        private System.Windows.Forms.Timer tmrLyncReconnect;
        private System.Windows.Forms.PictureBox pbLyncWarning;
        private System.Windows.Forms.Timer tmrCheckCGAExit;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.PictureBox pbLyncOK;
        private System.Windows.Forms.PictureBox pbCGWarn;
        private System.Windows.Forms.PictureBox pbCGOK;
        private System.Windows.Forms.Label lblCallGuide;
        private System.Windows.Forms.Label lblLync;
        private System.Windows.Forms.Label lblCallsAutoAnswered;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;

        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            } // Dispose

        #region Windows Form Designer generated code
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tbErrors = new System.Windows.Forms.TextBox();
            this.tmrLyncReconnect = new System.Windows.Forms.Timer(this.components);
            this.pbLyncWarning = new System.Windows.Forms.PictureBox();
            this.tmrCheckCGAExit = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pbLyncOK = new System.Windows.Forms.PictureBox();
            this.pbCGWarn = new System.Windows.Forms.PictureBox();
            this.pbCGOK = new System.Windows.Forms.PictureBox();
            this.lblCallGuide = new System.Windows.Forms.Label();
            this.lblLync = new System.Windows.Forms.Label();
            this.lblCallsAutoAnswered = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbLyncWarning)).BeginInit();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLyncOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCGWarn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCGOK)).BeginInit();
            this.SuspendLayout();
            // 
            // tbErrors
            // 
            this.tbErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbErrors.Location = new System.Drawing.Point(12, 112);
            this.tbErrors.Multiline = true;
            this.tbErrors.Name = "tbErrors";
            this.tbErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbErrors.Size = new System.Drawing.Size(304, 0);
            this.tbErrors.TabIndex = 3;
            this.tbErrors.Visible = false;
            // 
            // tmrLyncReconnect
            // 
            this.tmrLyncReconnect.Interval = 10000;
            this.tmrLyncReconnect.Tick += new System.EventHandler(this.tmrReconnect_Tick);
            // 
            // pbLyncWarning
            // 
            this.pbLyncWarning.Image = ((System.Drawing.Image)(resources.GetObject("pbLyncWarning.Image")));
            this.pbLyncWarning.Location = new System.Drawing.Point(12, 63);
            this.pbLyncWarning.Name = "pbLyncWarning";
            this.pbLyncWarning.Size = new System.Drawing.Size(16, 16);
            this.pbLyncWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbLyncWarning.TabIndex = 4;
            this.pbLyncWarning.TabStop = false;
            // 
            // tmrCheckCGAExit
            // 
            this.tmrCheckCGAExit.Interval = 10000;
            this.tmrCheckCGAExit.Tick += new System.EventHandler(this.tmrCheckCGAExit_Tick);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(325, 24);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.OnExit);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // pbLyncOK
            // 
            this.pbLyncOK.Image = ((System.Drawing.Image)(resources.GetObject("pbLyncOK.Image")));
            this.pbLyncOK.Location = new System.Drawing.Point(12, 63);
            this.pbLyncOK.Name = "pbLyncOK";
            this.pbLyncOK.Size = new System.Drawing.Size(16, 16);
            this.pbLyncOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbLyncOK.TabIndex = 9;
            this.pbLyncOK.TabStop = false;
            this.pbLyncOK.Visible = false;
            // 
            // pbCGWarn
            // 
            this.pbCGWarn.Image = ((System.Drawing.Image)(resources.GetObject("pbCGWarn.Image")));
            this.pbCGWarn.Location = new System.Drawing.Point(12, 27);
            this.pbCGWarn.Name = "pbCGWarn";
            this.pbCGWarn.Size = new System.Drawing.Size(16, 16);
            this.pbCGWarn.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbCGWarn.TabIndex = 10;
            this.pbCGWarn.TabStop = false;
            // 
            // pbCGOK
            // 
            this.pbCGOK.Image = ((System.Drawing.Image)(resources.GetObject("pbCGOK.Image")));
            this.pbCGOK.Location = new System.Drawing.Point(12, 28);
            this.pbCGOK.Name = "pbCGOK";
            this.pbCGOK.Size = new System.Drawing.Size(16, 16);
            this.pbCGOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbCGOK.TabIndex = 11;
            this.pbCGOK.TabStop = false;
            this.pbCGOK.Visible = false;
            // 
            // lblCallGuide
            // 
            this.lblCallGuide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCallGuide.Location = new System.Drawing.Point(30, 28);
            this.lblCallGuide.Name = "lblCallGuide";
            this.lblCallGuide.Size = new System.Drawing.Size(295, 28);
            this.lblCallGuide.TabIndex = 12;
            this.lblCallGuide.Text = "lblCallGuide";
            // 
            // lblLync
            // 
            this.lblLync.Location = new System.Drawing.Point(30, 63);
            this.lblLync.Name = "lblLync";
            this.lblLync.Size = new System.Drawing.Size(284, 28);
            this.lblLync.TabIndex = 13;
            this.lblLync.Text = "lblLync";
            // 
            // lblCallsAutoAnswered
            // 
            this.lblCallsAutoAnswered.AutoSize = true;
            this.lblCallsAutoAnswered.Location = new System.Drawing.Point(12, 92);
            this.lblCallsAutoAnswered.Name = "lblCallsAutoAnswered";
            this.lblCallsAutoAnswered.Size = new System.Drawing.Size(108, 13);
            this.lblCallsAutoAnswered.TabIndex = 14;
            this.lblCallsAutoAnswered.Text = "lblCallsAutoAnswered";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(325, 114);
            this.Controls.Add(this.lblCallsAutoAnswered);
            this.Controls.Add(this.lblLync);
            this.Controls.Add(this.lblCallGuide);
            this.Controls.Add(this.pbCGOK);
            this.Controls.Add(this.pbCGWarn);
            this.Controls.Add(this.pbLyncOK);
            this.Controls.Add(this.pbLyncWarning);
            this.Controls.Add(this.tbErrors);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(330, 100);
            this.Name = "MainForm";
            this.Text = "ACE Connector for Skype";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pbLyncWarning)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLyncOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCGWarn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCGOK)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            } // InitializeComponent
        #endregion
        } // partial class MainForm
    } // namespace ACEConnectorForSkype
