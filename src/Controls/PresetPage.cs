using System.Windows.Forms;

namespace AMP1_16_M.Controls
{
    /// <summary>
    /// The presets page. Presets are not part of this program yet, so it is empty.
    /// </summary>
    public class PresetPage : UserControl
    {
    }
}
