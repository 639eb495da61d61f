/*
 * The two severities an AlertMessage can carry: warning or error.
 */
namespace EvsaLix.UI.UserInput
{
    public enum AlertSeverity
    {
        Warning,
        Error
    }
}
