/*
 * Android services the shared code asks for: toasts, file paths under app storage, Bluetooth
 * permission checks and requests, window and app control, and font, store and target-level
 * queries.
 */
namespace StreetTunerMobile.Interfaces
{
    public interface IAndroidMethods
    {
        int ReflashFileDownloadPacketSize { get; }
        void ShowToast(string message);
        void ShowShortToast(string message);
        string GetFilePath(string fileName, string baseDirectoryName = "", bool zipfile = false);
        string[] GetRecordingFilesFromStorage();
        string GetDefaultSystemFont();
        bool CheckForBluetoothScanPermissions();
        void RequestBluetoothPermissions();
        bool CheckTargetFramework();
        void CloseApplication();
        void HideStatusBar(bool hide);
        void OpenAppSettings();
        string GetStore();
    }
}
