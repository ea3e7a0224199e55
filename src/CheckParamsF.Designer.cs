namespace TorraRo
{
    partial class CheckParamsF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckParamsF));
            this.chkCheckComm = new System.Windows.Forms.CheckBox();
            this.chkGetSignature = new System.Windows.Forms.CheckBox();
            this.lblTin = new System.Windows.Forms.Label();
            this.ctrlTin = new System.Windows.Forms.TextBox();
            this.btnOK = new miButton();
            this.btnCancel = new miButton();
            this.SuspendLayout();
            // 
            // chkCheckComm
            // 
            resources.ApplyResources(this.chkCheckComm, "chkCheckComm");
            this.chkCheckComm.Checked = true;
            this.chkCheckComm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCheckComm.Location = new System.Drawing.Point(15, 15);
            this.chkCheckComm.Name = "chkCheckComm";
            this.chkCheckComm.Size = new System.Drawing.Size(290, 20);
            this.chkCheckComm.TabIndex = 0;
            this.chkCheckComm.UseVisualStyleBackColor = true;
            // 
            // chkGetSignature
            // 
            resources.ApplyResources(this.chkGetSignature, "chkGetSignature");
            this.chkGetSignature.Location = new System.Drawing.Point(15, 41);
            this.chkGetSignature.Name = "chkGetSignature";
            this.chkGetSignature.Size = new System.Drawing.Size(290, 20);
            this.chkGetSignature.TabIndex = 1;
            this.chkGetSignature.UseVisualStyleBackColor = true;
            // 
            // lblTin
            // 
            this.lblTin.Location = new System.Drawing.Point(12, 74);
            this.lblTin.Name = "lblTin";
            this.lblTin.Size = new System.Drawing.Size(120, 20);
            this.lblTin.TabIndex = 2;
            this.lblTin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ctrlTin
            // 
            this.ctrlTin.Location = new System.Drawing.Point(138, 74);
            this.ctrlTin.MaxLength = 20;
            this.ctrlTin.Name = "ctrlTin";
            this.ctrlTin.Size = new System.Drawing.Size(167, 20);
            this.ctrlTin.TabIndex = 3;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(149, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 4;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(230, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 5;
            // 
            // CheckParamsF
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 150);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.ctrlTin);
            this.Controls.Add(this.lblTin);
            this.Controls.Add(this.chkGetSignature);
            this.Controls.Add(this.chkCheckComm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckParamsF";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chkCheckComm;
        private System.Windows.Forms.CheckBox chkGetSignature;
        private System.Windows.Forms.Label lblTin;
        private System.Windows.Forms.TextBox ctrlTin;
        private miButton btnOK;
        private miButton btnCancel;
    }
}
