// SKELETON - to be filled in
using System.Windows.Forms;
namespace TorraRo
{
    public partial class WaitForm : Form
    {
        public void UpdateWorkCaption(string text) { }
    }
}
