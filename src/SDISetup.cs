using System.Windows.Forms;

namespace AMP1_16_M
{
    /// <summary>
    /// The setup page of one SDI input. Setups are not part of this program yet, so the page is
    /// empty; the form only sets whether its trim menu may be used.
    /// </summary>
    public class SDISetup : UserControl
    {
        public bool TrimEnabled { get; set; }
    }
}
