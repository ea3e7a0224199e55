using System.Windows.Forms;

namespace TorraRo
{
    /// <summary>
    /// Small window that MainF shows on a background thread while a device works.
    /// </summary>
    public partial class WaitForm : Form
    {
        public WaitForm()
        {
            InitializeComponent();
            pictureLoading.Image = Resources.Loading;
        }

        public void UpdateWorkCaption(string text)
        {
            lblWork.Text = text;
        }
    }
}
