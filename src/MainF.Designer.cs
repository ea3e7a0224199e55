using System;
using System.Windows.Forms;

namespace TorraRo
{
    partial class MainF
    {
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem miSetup;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem miExit;
        private NotifyIcon notifyIcon1;
        private ToolStripMenuItem fiscalDeviceToolStripMenuItem;
        private ToolStripMenuItem miFiscalZreport;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem miFiscalTest;
        private ToolStripMenuItem miFiscalVerify;
        private System.ComponentModel.IContainer components;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem miFiscalUploadSfile;
        private ToolStripMenuItem testPdfToolStripMenuItem;
        private ToolStripMenuItem eFTDeviceToolStripMenuItem;
        private ToolStripMenuItem miEftTest;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem miFiscalUploadInfo;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainF));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.fiscalDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miFiscalVerify = new System.Windows.Forms.ToolStripMenuItem();
            this.miFiscalTest = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.miFiscalZreport = new System.Windows.Forms.ToolStripMenuItem();
            this.miFiscalUploadSfile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.eFTDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miEftTest = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.testPdfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.miFiscalUploadInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSetup,
            this.toolStripMenuItem1,
            this.fiscalDeviceToolStripMenuItem,
            this.toolStripMenuItem2,
            this.eFTDeviceToolStripMenuItem,
            this.toolStripMenuItem4,
            this.miExit,
            this.testPdfToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // miSetup
            // 
            this.miSetup.Name = "miSetup";
            resources.ApplyResources(this.miSetup, "miSetup");
            this.miSetup.Click += new System.EventHandler(this.miSetup_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // fiscalDeviceToolStripMenuItem
            // 
            this.fiscalDeviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFiscalVerify,
            this.miFiscalTest,
            this.toolStripMenuItem3,
            this.miFiscalZreport,
            this.miFiscalUploadSfile,
            this.miFiscalUploadInfo});
            this.fiscalDeviceToolStripMenuItem.Name = "fiscalDeviceToolStripMenuItem";
            resources.ApplyResources(this.fiscalDeviceToolStripMenuItem, "fiscalDeviceToolStripMenuItem");
            // 
            // miFiscalVerify
            // 
            this.miFiscalVerify.Name = "miFiscalVerify";
            resources.ApplyResources(this.miFiscalVerify, "miFiscalVerify");
            this.miFiscalVerify.Click += new System.EventHandler(this.miFiscalVerify_Click);
            // 
            // miFiscalTest
            // 
            this.miFiscalTest.Name = "miFiscalTest";
            resources.ApplyResources(this.miFiscalTest, "miFiscalTest");
            this.miFiscalTest.Click += new System.EventHandler(this.miFiscalTest_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // miFiscalZreport
            // 
            this.miFiscalZreport.Name = "miFiscalZreport";
            resources.ApplyResources(this.miFiscalZreport, "miFiscalZreport");
            this.miFiscalZreport.Click += new System.EventHandler(this.miFiscalZreport_Click);
            // 
            // miFiscalUploadSfile
            // 
            this.miFiscalUploadSfile.Name = "miFiscalUploadSfile";
            resources.ApplyResources(this.miFiscalUploadSfile, "miFiscalUploadSfile");
            this.miFiscalUploadSfile.Click += new System.EventHandler(this.miFiscalUploadSfile_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // eFTDeviceToolStripMenuItem
            // 
            this.eFTDeviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miEftTest});
            this.eFTDeviceToolStripMenuItem.Name = "eFTDeviceToolStripMenuItem";
            resources.ApplyResources(this.eFTDeviceToolStripMenuItem, "eFTDeviceToolStripMenuItem");
            // 
            // miEftTest
            // 
            this.miEftTest.Name = "miEftTest";
            resources.ApplyResources(this.miEftTest, "miEftTest");
            this.miEftTest.Click += new System.EventHandler(this.miEftTest_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            resources.ApplyResources(this.miExit, "miExit");
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // testPdfToolStripMenuItem
            // 
            this.testPdfToolStripMenuItem.Name = "testPdfToolStripMenuItem";
            resources.ApplyResources(this.testPdfToolStripMenuItem, "testPdfToolStripMenuItem");
            this.testPdfToolStripMenuItem.Click += new System.EventHandler(this.testPdfToolStripMenuItem_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            // 
            // miFiscalUploadInfo
            // 
            this.miFiscalUploadInfo.Name = "miFiscalUploadInfo";
            resources.ApplyResources(this.miFiscalUploadInfo, "miFiscalUploadInfo");
            this.miFiscalUploadInfo.Click += new System.EventHandler(this.miFiscalUploadInfo_Click);
            // 
            // MainF
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainF";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
