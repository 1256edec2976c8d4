/*
 * Shows the fixed RTF help text in a docked rich text box, loaded once when the form is
 * constructed.
 */
using System.Windows.Forms;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Help
{
    public partial class HelpForm : Form
    {
        public HelpForm()
        {
            InitializeComponent();
            // Load the RTF from a static or resource-based string
            richTextBoxHelp.Rtf = HelpContent.ExcelHelpRtf;
        }
    }
}
