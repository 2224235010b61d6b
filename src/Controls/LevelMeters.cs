using System.Windows.Forms;

namespace AMP1_16_M.Controls
{
    /// <summary>
    /// The level meters page. Level meters are not part of this program yet, so it is empty.
    /// </summary>
    public class LevelMeters : UserControl
    {
    }
}
