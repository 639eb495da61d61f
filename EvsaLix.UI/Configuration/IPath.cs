namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Path operations, as <see cref="System.IO.Path"/> offers them.
    /// </summary>
    public interface IPath
    {
        string GetExtension(string path);
    }
}
