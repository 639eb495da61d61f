namespace EvsaLix.Configuration
{
    public static class ReservedSettingPaths
    {
        /// <summary>
        /// Where facts about the saved file itself (such as versions) are kept.
        /// </summary>
        public static readonly SettingPath FileInfo = SettingPath.Create("FileInfo");
    }
}
