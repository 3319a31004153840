using System.Windows.Forms;

namespace ReportSpamPlugin
{
    /// <summary>Tells the user that the selected messages are being reported.</summary>
    public partial class Notification : Form
    {
        public Notification()
        {
            InitializeComponent();
        }
    }
}
