namespace ManageabilityControls
{
    partial class MeInfoForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeInfoForm));
            this.closeButton = new System.Windows.Forms.Button();
            this.mainListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copySelectedValuesOnlyToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.copySelectedNamesValuesToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.unProvisionButton = new System.Windows.Forms.Button();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // mainListView
            // 
            resources.ApplyResources(this.mainListView, "mainListView");
            this.mainListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.mainListView.ContextMenuStrip = this.contextMenuStrip;
            this.mainListView.FullRowSelect = true;
            this.mainListView.GridLines = true;
            this.mainListView.Name = "mainListView";
            this.mainListView.UseCompatibleStateImageBehavior = false;
            this.mainListView.View = System.Windows.Forms.View.Details;
            this.mainListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainListView_KeyDown);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copySelectedValuesOnlyToolStripMenuItem2,
            this.copySelectedNamesValuesToolStripMenuItem2,
            this.selectAllToolStripMenuItem2});
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // copySelectedValuesOnlyToolStripMenuItem2
            // 
            this.copySelectedValuesOnlyToolStripMenuItem2.Name = "copySelectedValuesOnlyToolStripMenuItem2";
            resources.ApplyResources(this.copySelectedValuesOnlyToolStripMenuItem2, "copySelectedValuesOnlyToolStripMenuItem2");
            this.copySelectedValuesOnlyToolStripMenuItem2.Click += new System.EventHandler(this.copySelectedValuesOnlyToolStripMenuItem2_Click);
            // 
            // copySelectedNamesValuesToolStripMenuItem2
            // 
            this.copySelectedNamesValuesToolStripMenuItem2.Name = "copySelectedNamesValuesToolStripMenuItem2";
            resources.ApplyResources(this.copySelectedNamesValuesToolStripMenuItem2, "copySelectedNamesValuesToolStripMenuItem2");
            this.copySelectedNamesValuesToolStripMenuItem2.Click += new System.EventHandler(this.copySelectedNamesValuesToolStripMenuItem2_Click);
            // 
            // selectAllToolStripMenuItem2
            // 
            this.selectAllToolStripMenuItem2.Name = "selectAllToolStripMenuItem2";
            resources.ApplyResources(this.selectAllToolStripMenuItem2, "selectAllToolStripMenuItem2");
            this.selectAllToolStripMenuItem2.Click += new System.EventHandler(this.selectAllToolStripMenuItem2_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::ManageabilityControls.Properties.Resources.Chip;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // unProvisionButton
            // 
            resources.ApplyResources(this.unProvisionButton, "unProvisionButton");
            this.unProvisionButton.Name = "unProvisionButton";
            this.unProvisionButton.UseVisualStyleBackColor = true;
            this.unProvisionButton.Click += new System.EventHandler(this.unProvisionButton_Click);
            // 
            // MeInfoForm
            // 
            this.AcceptButton = this.closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.unProvisionButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mainListView);
            this.Controls.Add(this.closeButton);
            this.MaximizeBox = false;
            this.Name = "MeInfoForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MeInfoForm_FormClosing);
            this.Shown += new System.EventHandler(this.MeInfoForm_Load);
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.ListView mainListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copySelectedValuesOnlyToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem copySelectedNamesValuesToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem2;
        private System.Windows.Forms.Button unProvisionButton;
    }
}
