using System.Windows.Controls;

namespace EvsaLix.UI.Controls
{
    /// <summary>
    /// A button placed as a field in a row of controls (such as a run's Abort and Finish).
    /// </summary>
    public class ButtonField : Button
    {
    }
}
