using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraRo
{
    /// <summary>
    /// Dialog of Fiscal device -> Test device: what to test, and the TIN that the test signature
    /// needs.
    /// </summary>
    public partial class CheckParamsF : Form
    {
        public CheckParamsF()
        {
            InitializeComponent();
            Icon = global::TorraRo.Resources.esmart;
            lblTin.Text = Resources.sTraderTin;
        }

        public bool CheckComm
        {
            get { return chkCheckComm.Checked; }
            set { chkCheckComm.Checked = value; }
        }

        public bool GetSignature
        {
            get { return chkGetSignature.Checked; }
            set { chkGetSignature.Checked = value; }
        }

        public string CompanyTin
        {
            get { return ctrlTin.Text; }
            set { ctrlTin.Text = value; }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only OK is checked: a signature test cannot run without the TIN.
            base.OnClosing(e);
            if (DialogResult == DialogResult.OK && GetSignature && String.IsNullOrWhiteSpace(CompanyTin))
            {
                MessageBox.Show(this, Resources.sProvideTin, lblTin.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }
    }
}
