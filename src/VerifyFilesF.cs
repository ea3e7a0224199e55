using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraRo
{
    /// <summary>
    /// Fiscal device → Verify files for the Algobox: the last files, or a range of Z numbers.
    /// </summary>
    public partial class VerifyFilesF : Form
    {
        public VerifyFilesF()
        {
            InitializeComponent();
            Icon = global::TorraRo.Resources.esmart;
            rbLast.Text = Resources.sVerifyTypeLast;
            rbFromTo.Text = Resources.sVerifyTypeFromTo;
        }

        /// <summary>
        /// Both are null when the last files are to be verified.
        /// </summary>
        public short? FromZ { get; set; }
        public short? ToZ { get; set; }

        /// <summary>
        /// Checks the range typed in the From Z / To Z boxes. Returns the error text, or null when
        /// both are Z numbers (positive shorts) and From is not above To.
        /// </summary>
        internal static string CheckZRange(string sFromZ, string sToZ, out short? fromZ, out short? toZ)
        {
            fromZ = null;
            toZ = null;
            if (String.IsNullOrWhiteSpace(sFromZ) || String.IsNullOrWhiteSpace(sToZ))
            {
                return Resources.sFromToZNotDefined;
            }

            short nFromZ;
            short nToZ;
            if (!Int16.TryParse(sFromZ.Trim(), out nFromZ) || nFromZ <= 0 || !Int16.TryParse(sToZ.Trim(), out nToZ) || nToZ <= 0)
            {
                return Resources.sInvalidZNumber;
            }
            if (nFromZ > nToZ)
            {
                return Resources.sToZGreaterFromZ;
            }

            fromZ = nFromZ;
            toZ = nToZ;
            return null;
        }

        private void rbFromTo_CheckedChanged(object sender, EventArgs e)
        {
            ctrlFromZ.Enabled = rbFromTo.Checked;
            ctrlToZ.Enabled = rbFromTo.Checked;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The checks run only for OK; a failed check keeps the dialog open.
            base.OnClosing(e);

            if (DialogResult == DialogResult.OK)
            {
                short? fromZ = null;
                short? toZ = null;
                if (rbFromTo.Checked)
                {
                    string sError = CheckZRange(ctrlFromZ.Text, ctrlToZ.Text, out fromZ, out toZ);
                    if (sError != null)
                    {
                        MessageBox.Show(this, sError, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                FromZ = fromZ;
                ToZ = toZ;
            }
        }
    }
}
