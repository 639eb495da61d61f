namespace EvsaLix.UI.Shell.Composition
{
    /// <summary>
    /// Registered when the shell shows a splash screen while it starts.
    /// </summary>
    public sealed class SplashOptions
    {
    }
}
