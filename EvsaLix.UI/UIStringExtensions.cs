namespace EvsaLix.UI
{
    /// <summary>
    /// The text helpers of EvsaLix.Extensions for the UI code that imports EvsaLix.UI rather than
    /// EvsaLix.Extensions (messages matched to choose a dialog).
    /// </summary>
    public static class UIStringExtensions
    {
        public static bool CaseInsensitiveContains(this string text, string part) => Extensions.StringExtensions.CaseInsensitiveContains(text, part);
    }
}
