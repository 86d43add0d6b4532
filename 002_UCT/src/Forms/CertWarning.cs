using System.Windows.Forms;
using UCT.Utils;

namespace UCT.Forms
{
    /// <summary>
    /// Warns about a server certificate problem; Yes goes on connecting, No stops.
    /// </summary>
    public partial class CertWarning : Form
    {
        public CertWarning(string description)
        {
            InitializeComponent();
            this.Text = CertificateUtils.header;
            this.descriptionLabel.Text = description;
        }
    }
}
