namespace VelbeTia
{
    partial class VelbeTia
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelbeTia));
            this.m_lblMessage = new System.Windows.Forms.Label();
            this.m_lblNewVersion = new System.Windows.Forms.Label();
            this.m_btnUpdate = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_pbUpdate = new System.Windows.Forms.ProgressBar();
            this.m_lblCopyingFiles = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_lblMessage
            // 
            this.m_lblMessage.AutoSize = true;
            this.m_lblMessage.Location = new System.Drawing.Point(16, 26);
            this.m_lblMessage.Name = "m_lblMessage";
            this.m_lblMessage.Size = new System.Drawing.Size(223, 13);
            this.m_lblMessage.TabIndex = 0;
            this.m_lblMessage.Text = "Updating DalraTor MBA Prep Courseware...";
            // 
            // m_lblNewVersion
            // 
            this.m_lblNewVersion.AutoSize = true;
            this.m_lblNewVersion.Location = new System.Drawing.Point(16, 63);
            this.m_lblNewVersion.Name = "m_lblNewVersion";
            this.m_lblNewVersion.Size = new System.Drawing.Size(86, 13);
            this.m_lblNewVersion.TabIndex = 2;
            this.m_lblNewVersion.Text = "Update Version: ";
            // 
            // m_btnUpdate
            // 
            this.m_btnUpdate.Location = new System.Drawing.Point(214, 138);
            this.m_btnUpdate.Name = "m_btnUpdate";
            this.m_btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.m_btnUpdate.TabIndex = 3;
            this.m_btnUpdate.Text = "Update";
            this.m_btnUpdate.UseVisualStyleBackColor = true;
            this.m_btnUpdate.Click += new System.EventHandler(this.onUpdateClicked);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Location = new System.Drawing.Point(295, 138);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 4;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.onCancelClicked);
            // 
            // m_pbUpdate
            // 
            this.m_pbUpdate.Location = new System.Drawing.Point(19, 112);
            this.m_pbUpdate.Margin = new System.Windows.Forms.Padding(10);
            this.m_pbUpdate.MarqueeAnimationSpeed = 50;
            this.m_pbUpdate.Name = "m_pbUpdate";
            this.m_pbUpdate.Size = new System.Drawing.Size(354, 13);
            this.m_pbUpdate.Step = 1;
            this.m_pbUpdate.TabIndex = 5;
            this.m_pbUpdate.Visible = false;
            // 
            // m_lblCopyingFiles
            // 
            this.m_lblCopyingFiles.AutoSize = true;
            this.m_lblCopyingFiles.Location = new System.Drawing.Point(16, 89);
            this.m_lblCopyingFiles.Name = "m_lblCopyingFiles";
            this.m_lblCopyingFiles.Size = new System.Drawing.Size(98, 13);
            this.m_lblCopyingFiles.TabIndex = 6;
            this.m_lblCopyingFiles.Text = "Copying new files...";
            this.m_lblCopyingFiles.Visible = false;
            // 
            // VelbeTia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 173);
            this.Controls.Add(this.m_lblCopyingFiles);
            this.Controls.Add(this.m_pbUpdate);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnUpdate);
            this.Controls.Add(this.m_lblNewVersion);
            this.Controls.Add(this.m_lblMessage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "VelbeTia";
            this.Text = "DalraTor MBA Prep Courseware Update";
            this.Load += new System.EventHandler(this.VelbeTia_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_lblMessage;
        private System.Windows.Forms.Label m_lblNewVersion;
        private System.Windows.Forms.Button m_btnUpdate;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.ProgressBar m_pbUpdate;
        private System.Windows.Forms.Label m_lblCopyingFiles;
    }
}
