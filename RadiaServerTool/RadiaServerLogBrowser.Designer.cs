namespace RadiaServerTool {
    partial class RadiaServerLogBrowser {
        /// <summary>
        /// Image list for the tree views.
        /// </summary>
        private System.Windows.Forms.ImageList treeviewIcons;

        private System.ComponentModel.IContainer components = null;


        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editLocationsToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusMain;
        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.TreeView treeMain;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripLabelMessage;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private TalbeNor.Windows.Gui.SyntaxHighlightingTextBox richTextMain;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unclutterLogToolStripMenuItem;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tpRCS;
        private System.Windows.Forms.Label lblIPFilter;
        private System.Windows.Forms.TextBox txtIPFilter;
        private System.Windows.Forms.TabPage tpRadish;
        private System.Windows.Forms.TreeView treeRadish;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadiaServerLogBrowser));
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editLocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unclutterLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusMain = new System.Windows.Forms.StatusStrip();
            this.toolStripLabelMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tpRCS = new System.Windows.Forms.TabPage();
            this.lblIPFilter = new System.Windows.Forms.Label();
            this.treeMain = new System.Windows.Forms.TreeView();
            this.txtIPFilter = new System.Windows.Forms.TextBox();
            this.tpRadish = new System.Windows.Forms.TabPage();
            this.treeRadish = new System.Windows.Forms.TreeView();
            this.richTextMain = new TalbeNor.Windows.Gui.SyntaxHighlightingTextBox();
            this.menuMain.SuspendLayout();
            this.statusMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tpRCS.SuspendLayout();
            this.tpRadish.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(1170, 24);
            this.menuMain.TabIndex = 0;
            this.menuMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editLocationsToolStripMenuItem,
            this.toolStripSeparator1,
            this.ExportToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // editLocationsToolStripMenuItem
            // 
            this.editLocationsToolStripMenuItem.Name = "editLocationsToolStripMenuItem";
            this.editLocationsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.editLocationsToolStripMenuItem.Text = "&Edit Locations...";
            this.editLocationsToolStripMenuItem.Click += new System.EventHandler(this.editLocationsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(214, 6);
            // 
            // ExportToolStripMenuItem
            // 
            this.ExportToolStripMenuItem.Enabled = false;
            this.ExportToolStripMenuItem.Name = "ExportToolStripMenuItem";
            this.ExportToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.ExportToolStripMenuItem.Text = "&Export displayed log lines...";
            this.ExportToolStripMenuItem.Click += new System.EventHandler(this.ExportToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(214, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.unclutterLogToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // unclutterLogToolStripMenuItem
            // 
            this.unclutterLogToolStripMenuItem.Name = "unclutterLogToolStripMenuItem";
            this.unclutterLogToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.unclutterLogToolStripMenuItem.Text = "Unclutter Log";
            this.unclutterLogToolStripMenuItem.Click += new System.EventHandler(this.unclutterLogToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusMain
            // 
            this.statusMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelMessage,
            this.toolStripProgressBar});
            this.statusMain.Location = new System.Drawing.Point(0, 780);
            this.statusMain.Name = "statusMain";
            this.statusMain.Size = new System.Drawing.Size(1170, 22);
            this.statusMain.TabIndex = 1;
            this.statusMain.Text = "statusStrip1";
            // 
            // toolStripLabelMessage
            // 
            this.toolStripLabelMessage.Name = "toolStripLabelMessage";
            this.toolStripLabelMessage.Size = new System.Drawing.Size(1053, 17);
            this.toolStripLabelMessage.Spring = true;
            this.toolStripLabelMessage.Text = "toolStri";
            this.toolStripLabelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 16);
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitMain.Location = new System.Drawing.Point(0, 24);
            this.splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            this.splitMain.Panel1.Controls.Add(this.tabMain);
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.Controls.Add(this.richTextMain);
            this.splitMain.Size = new System.Drawing.Size(1170, 756);
            this.splitMain.SplitterDistance = 298;
            this.splitMain.TabIndex = 2;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tpRCS);
            this.tabMain.Controls.Add(this.tpRadish);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(298, 756);
            this.tabMain.TabIndex = 5;
            // 
            // tpRCS
            // 
            this.tpRCS.Controls.Add(this.lblIPFilter);
            this.tpRCS.Controls.Add(this.treeMain);
            this.tpRCS.Controls.Add(this.txtIPFilter);
            this.tpRCS.Location = new System.Drawing.Point(4, 22);
            this.tpRCS.Name = "tpRCS";
            this.tpRCS.Padding = new System.Windows.Forms.Padding(3);
            this.tpRCS.Size = new System.Drawing.Size(290, 730);
            this.tpRCS.TabIndex = 0;
            this.tpRCS.Text = "RCS";
            this.tpRCS.UseVisualStyleBackColor = true;
            // 
            // lblIPFilter
            // 
            this.lblIPFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblIPFilter.AutoSize = true;
            this.lblIPFilter.Location = new System.Drawing.Point(6, 707);
            this.lblIPFilter.Name = "lblIPFilter";
            this.lblIPFilter.Size = new System.Drawing.Size(42, 13);
            this.lblIPFilter.TabIndex = 6;
            this.lblIPFilter.Text = "IP Filter";
            // 
            // treeMain
            // 
            this.treeMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeMain.Location = new System.Drawing.Point(0, 0);
            this.treeMain.Name = "treeMain";
            this.treeMain.ShowNodeToolTips = true;
            this.treeMain.Size = new System.Drawing.Size(290, 698);
            this.treeMain.TabIndex = 2;
            this.treeMain.TabStop = false;
            this.treeMain.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeMain_BeforeSelect);
            this.treeMain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeMain_AfterSelect);
            // 
            // txtIPFilter
            // 
            this.txtIPFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtIPFilter.Location = new System.Drawing.Point(54, 704);
            this.txtIPFilter.Name = "txtIPFilter";
            this.txtIPFilter.Size = new System.Drawing.Size(230, 20);
            this.txtIPFilter.TabIndex = 5;
            this.txtIPFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIPFilter_KeyDown);
            this.txtIPFilter.Leave += new System.EventHandler(this.txtIPFilter_Leave);
            // 
            // tpRadish
            // 
            this.tpRadish.Controls.Add(this.treeRadish);
            this.tpRadish.Location = new System.Drawing.Point(4, 22);
            this.tpRadish.Name = "tpRadish";
            this.tpRadish.Padding = new System.Windows.Forms.Padding(3);
            this.tpRadish.Size = new System.Drawing.Size(290, 730);
            this.tpRadish.TabIndex = 1;
            this.tpRadish.Text = "Radish";
            this.tpRadish.UseVisualStyleBackColor = true;
            // 
            // treeRadish
            // 
            this.treeRadish.Location = new System.Drawing.Point(0, 0);
            this.treeRadish.Name = "treeRadish";
            this.treeRadish.Size = new System.Drawing.Size(290, 730);
            this.treeRadish.TabIndex = 0;
            this.treeRadish.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeRadish_BeforeSelect);
            this.treeRadish.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeRadish_AfterSelect);
            // 
            // richTextMain
            // 
            this.richTextMain.BackColor = System.Drawing.SystemColors.Window;
            this.richTextMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextMain.ForeColor = System.Drawing.SystemColors.WindowText;
            this.richTextMain.HighlightColor = System.Drawing.Color.LightBlue;
            this.richTextMain.Lines = ((System.Collections.Generic.List<string>)(resources.GetObject("richTextMain.Lines")));
            this.richTextMain.Location = new System.Drawing.Point(0, 0);
            this.richTextMain.Name = "richTextMain";
            this.richTextMain.Size = new System.Drawing.Size(868, 756);
            this.richTextMain.TabIndex = 0;
            // 
            // RadiaServerLogBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1170, 802);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.statusMain);
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;
            this.Name = "RadiaServerLogBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Radia Server Log Browser";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RadiaServerLogBrowser_FormClosed);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.statusMain.ResumeLayout(false);
            this.statusMain.PerformLayout();
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.tabMain.ResumeLayout(false);
            this.tpRCS.ResumeLayout(false);
            this.tpRCS.PerformLayout();
            this.tpRadish.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
