/*
 * Output is appended, overwritten once, or overwritten every time.
 */
namespace Fenreria.UI.Client.Controllers
{
    public enum OverwriteMode
    {
        Append, 
        OverwriteOnce, 
        OverwriteAlways,
    }

}
