/*
 * Lists the account kinds a Windows service can run under.
 */
namespace JALVINO.SH.Service.Utils.ServiceInstaller {
    public enum WindowsServiceAccountType
    {
        LocalService,
        NetworkService,
        LocalSystem,
        User
    }
}
