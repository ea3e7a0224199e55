// SKELETON - to be filled in
using System.Windows.Forms;
namespace TorraRo
{
    public partial class VerifyFilesF : Form
    {
        public short? FromZ { get; set; }
        public short? ToZ { get; set; }
    }
}
