using EvsaLix.Application;

namespace Fenreria.Interfaces.Privilege
{
    /// <summary>
    /// Privileges by panel name.
    /// </summary>
    public interface IPrivilegeDictionary
    {
    }

    /// <summary>
    /// A service whose panels may be enabled or hidden per user privilege and application.
    /// </summary>
    public interface IPrivilege
    {
        IPrivilegeDictionary GetPrivilege();
        void GetPrivilege(ref IPrivilegeDictionary privileges);
        void SetPrivilege(IPrivilegeDictionary privilege);
        bool GetEnabled(ApplicationTypes applicationType, string panel);
        bool GetEnabled(string panel);
    }
}
