/*
 * Two accessibility values a setting can have: ReadOnly or ReadWrite.
 */
namespace EvsaLix.Results
{
    public enum SettingAccessibility
    {
        ReadOnly,
        ReadWrite,
    }
}
