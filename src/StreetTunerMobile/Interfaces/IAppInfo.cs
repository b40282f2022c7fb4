/*
 * Version and licence-link queries answered by the platform project.
 */
namespace StreetTunerMobile.Interfaces
{
    public interface IAppInfo
    {
        string GetAppVersion();
        string GetEulaUri();
        string GetSoftwareVersionNumber();
    }
}
