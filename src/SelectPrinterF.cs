// SKELETON - to be filled in
using System.Collections.Generic;
using System.Windows.Forms;
namespace TorraRo
{
    public partial class SelectPrinterF : Form
    {
        public List<short> AvailableChannels { get; set; }
        public short ChannelNo { get; set; }
        public string PrinterName { get; set; }
    }
}
