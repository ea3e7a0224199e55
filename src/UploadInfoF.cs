// SKELETON - to be filled in
using System.Collections.Generic;
using System.Windows.Forms;
using TorraRo.FiscalFiles;
namespace TorraRo
{
    public partial class UploadInfoF : Form
    {
        public short Kind { get; set; }
        public List<miZUploadInfo> Infos { get; set; }
    }
}
