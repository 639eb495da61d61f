using System.IO;

namespace System.Windows.Input
{
    /// <summary>
    /// Makes cursors from cursor files held as resources.
    /// </summary>
    public static class MouseCursorHelper
    {
        /// <summary>
        /// Makes a cursor from the bytes of a .cur or .ani file.
        /// </summary>
        public static Cursor LoadCursorFromResource(byte[] resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException(nameof(resource));
            }

            using (var stream = new MemoryStream(resource))
            {
                return new Cursor(stream);
            }
        }
    }
}
