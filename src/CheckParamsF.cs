// SKELETON - to be filled in
using System.Windows.Forms;
namespace TorraRo
{
    public partial class CheckParamsF : Form
    {
        public bool CheckComm { get; set; }
        public bool GetSignature { get; set; }
        public string CompanyTin { get; set; }
    }
}
