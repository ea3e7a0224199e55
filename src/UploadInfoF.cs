using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TorraRo.FiscalFiles;

namespace TorraRo
{
    /// <summary>
    /// Dialog of Fiscal device -> Upload info: the Z reports the device gave, issued or uploaded.
    /// </summary>
    public partial class UploadInfoF : Form
    {
        public UploadInfoF()
        {
            InitializeComponent();
            Icon = global::TorraRo.Resources.esmart;
        }

        public short Kind { get; set; }

        /// <summary>
        /// Must be set before the form loads, because OnLoad lists them.
        /// </summary>
        public List<miZUploadInfo> Infos { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UploadInfoF));
            lvInfos.BeginUpdate();
            foreach (miZUploadInfo info in Infos)
            {
                ListViewItem item = new ListViewItem(info.No.ToString());
                item.SubItems.Add(info.IssueDate.HasValue ? info.IssueDate.Value.ToString("g") : String.Empty);
                item.SubItems.Add(resources.GetString(info.Status == 1 ? "sUploaded" : "sIssued"));
                lvInfos.Items.Add(item);
            }
            lvInfos.EndUpdate();
        }
    }
}
