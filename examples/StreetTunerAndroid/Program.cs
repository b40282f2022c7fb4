using System;
using System.IO;
using Android.App;
using StreetTunerMobile.Droid;
using StreetTunerMobile.Interfaces;
using Xamarin.Forms;

namespace StreetTunerAndroid.Example
{
    // Usage: FILE_NAME...   e.g. trip.csv app.log report.pdf
    class Program
    {
        static void Main(string[] args)
        {
            Activity.Launch<MainActivity>();
            var android = DependencyService.Get<IAndroidMethods>();
            var appInfo = DependencyService.Get<IAppInfo>();

            foreach (var name in args)
            {
                var path = android.GetFilePath(name);
                File.WriteAllText(path, name);
                Console.WriteLine("Wrote " + path);
            }
            foreach (var recording in android.GetRecordingFilesFromStorage())
            {
                Console.WriteLine("Recording: " + recording);
            }
            android.ShowToast("Welcome to StreetTuner");
            Console.WriteLine("Target framework above API 30: " + android.CheckTargetFramework());
            Console.WriteLine("Bluetooth permissions: " + android.CheckForBluetoothScanPermissions());
            android.RequestBluetoothPermissions();
            Console.WriteLine("Bluetooth permissions after the request: " + android.CheckForBluetoothScanPermissions());
            android.HideStatusBar(true);
            DependencyService.Get<IOrientation>().LockOrientation(true);
            Console.WriteLine("Window flags: " + MainActivity.Instance.Window.Flags + ", orientation: " + MainActivity.Instance.RequestedOrientation);
            Console.WriteLine("App version: " + appInfo.GetAppVersion() + ", software version: " + appInfo.GetSoftwareVersionNumber());
            Console.WriteLine("EULA: " + appInfo.GetEulaUri());
            Console.WriteLine("Store: " + android.GetStore());
            Console.WriteLine("Font: " + android.GetDefaultSystemFont() + ", packet size: " + android.ReflashFileDownloadPacketSize);
            android.OpenAppSettings();
            android.CloseApplication();
        }
    }
}
