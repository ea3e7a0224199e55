namespace TorraRo
{
    partial class VerifyFilesF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VerifyFilesF));
            this.rbLast = new System.Windows.Forms.RadioButton();
            this.rbFromTo = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.ctrlFromZ = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ctrlToZ = new System.Windows.Forms.TextBox();
            this.button1 = new miButton();
            this.button2 = new miButton();
            this.SuspendLayout();
            // 
            // rbLast
            // 
            resources.ApplyResources(this.rbLast, "rbLast");
            this.rbLast.Checked = true;
            this.rbLast.Name = "rbLast";
            this.rbLast.TabStop = true;
            this.rbLast.UseVisualStyleBackColor = true;
            // 
            // rbFromTo
            // 
            resources.ApplyResources(this.rbFromTo, "rbFromTo");
            this.rbFromTo.Name = "rbFromTo";
            this.rbFromTo.UseVisualStyleBackColor = true;
            this.rbFromTo.CheckedChanged += new System.EventHandler(this.rbFromTo_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ctrlFromZ
            // 
            resources.ApplyResources(this.ctrlFromZ, "ctrlFromZ");
            this.ctrlFromZ.Enabled = false;
            this.ctrlFromZ.Name = "ctrlFromZ";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ctrlToZ
            // 
            resources.ApplyResources(this.ctrlToZ, "ctrlToZ");
            this.ctrlToZ.Enabled = false;
            this.ctrlToZ.Name = "ctrlToZ";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // VerifyFilesF
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.button2;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.ctrlToZ);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ctrlFromZ);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbFromTo);
            this.Controls.Add(this.rbLast);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VerifyFilesF";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton rbLast;
        private System.Windows.Forms.RadioButton rbFromTo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox ctrlFromZ;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox ctrlToZ;
        private miButton button1;
        private miButton button2;
    }
}
