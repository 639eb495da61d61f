namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of files and folders; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class FileIcons
    {
        public static readonly IconDescriptor File = new(
            nameof(File),
            "FileIconStyle");

        public static readonly IconDescriptor FolderOpen = new(
            nameof(FolderOpen),
            "FolderOpenIconStyle");
    }
}
