using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace TorraRo
{
    /// <summary>
    /// The dialog of Setup, Printers, Add: a free printing channel and an installed printer.
    /// </summary>
    public partial class SelectPrinterF : Form
    {
        public SelectPrinterF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The channels to choose from. Must be set before the form loads.
        /// </summary>
        public List<short> AvailableChannels { get; set; }

        /// <summary>
        /// Preselected when set before the form loads; the chosen channel after OK.
        /// </summary>
        public short ChannelNo { get; set; }

        /// <summary>
        /// The chosen printer after OK; null when none was chosen.
        /// </summary>
        public string PrinterName { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            foreach (short id in AvailableChannels)
            {
                ctrlChannel.Items.Add(id);
            }
            ctrlChannel.SelectedItem = ChannelNo;

            // Under Mono the installed printers are those of CUPS.
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                ctrlPrinter.Items.Add(printer);
            }
            ctrlPrinter.SelectedItem = new PrinterSettings().PrinterName;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (ctrlChannel.SelectedItem != null)
            {
                ChannelNo = (short)ctrlChannel.SelectedItem;
            }
            PrinterName = ctrlPrinter.SelectedItem as string;
        }
    }
}
