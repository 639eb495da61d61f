namespace EvsaLix.Configuration
{
    public static class ReservedPersisterPaths
    {
        /// <summary>
        /// Where settings are saved.
        /// </summary>
        public static readonly SettingPath Settings = SettingPath.Create("Settings");
    }
}
