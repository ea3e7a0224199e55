namespace TorraRo
{
    partial class SelectPrinterF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPrinterF));
            this.lblChannel = new System.Windows.Forms.Label();
            this.ctrlChannel = new miComboBox();
            this.lblPrinter = new System.Windows.Forms.Label();
            this.ctrlPrinter = new miComboBox();
            this.btnOK = new miButton();
            this.btnCancel = new miButton();
            this.SuspendLayout();
            // 
            // lblChannel
            // 
            this.lblChannel.AutoSize = true;
            this.lblChannel.Location = new System.Drawing.Point(12, 15);
            this.lblChannel.Name = "lblChannel";
            this.lblChannel.TabIndex = 0;
            resources.ApplyResources(this.lblChannel, "lblChannel");
            // 
            // ctrlChannel
            // 
            this.ctrlChannel.Location = new System.Drawing.Point(130, 12);
            this.ctrlChannel.Name = "ctrlChannel";
            this.ctrlChannel.Size = new System.Drawing.Size(80, 21);
            this.ctrlChannel.TabIndex = 1;
            // 
            // lblPrinter
            // 
            this.lblPrinter.AutoSize = true;
            this.lblPrinter.Location = new System.Drawing.Point(12, 48);
            this.lblPrinter.Name = "lblPrinter";
            this.lblPrinter.TabIndex = 2;
            resources.ApplyResources(this.lblPrinter, "lblPrinter");
            // 
            // ctrlPrinter
            // 
            this.ctrlPrinter.Location = new System.Drawing.Point(130, 45);
            this.ctrlPrinter.Name = "ctrlPrinter";
            this.ctrlPrinter.Size = new System.Drawing.Size(240, 21);
            this.ctrlPrinter.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(214, 84);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 4;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(295, 84);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 5;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            // 
            // SelectPrinterF
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 121);
            this.Controls.Add(this.lblChannel);
            this.Controls.Add(this.ctrlChannel);
            this.Controls.Add(this.lblPrinter);
            this.Controls.Add(this.ctrlPrinter);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectPrinterF";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblChannel;
        private miComboBox ctrlChannel;
        private System.Windows.Forms.Label lblPrinter;
        private miComboBox ctrlPrinter;
        private miButton btnOK;
        private miButton btnCancel;
    }
}
