namespace EvsaLix.UI
{
    /// <summary>
    /// Names an icon: its key, and the style resource that draws it.
    /// </summary>
    public sealed class IconDescriptor
    {
        public IconDescriptor(string key, string styleName)
        {
            Key = key;
            StyleName = styleName;
        }

        public string Key { get; }

        public string StyleName { get; }

        public override string ToString() => Key;
    }
}
