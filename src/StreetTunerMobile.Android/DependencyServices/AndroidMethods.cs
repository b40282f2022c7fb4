/*
 * Android side of the shared IAndroidMethods service: toasts, a folder layout for app files under
 * the app's external storage, Bluetooth permission checks and requests, status-bar and process
 * control, and links to settings and the store. The members share no fields; they all reach
 * Android through the application context or through Platform.CurrentActivity. The permission
 * check and the permission request are meant as a pair, checked first and requested when missing.
 * GetRecordingFilesFromStorage builds on GetFilePath, so both follow the same folder rules.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Widget;
using StreetTunerMobile.Constants;
using StreetTunerMobile.Droid.DependencyServices;
using StreetTunerMobile.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace StreetTunerMobile.Droid.DependencyServices
{
    public class AndroidMethods: IAndroidMethods
    {
        private const int downloadPacketSize = 2551;
        public int ReflashFileDownloadPacketSize => downloadPacketSize;

        /// <summary>
        /// Toasts must be created on the UI thread, so the call is posted there and may return
        /// before the toast appears.
        /// </summary>
        public void ShowToast(string message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
            });
        }

        public void ShowShortToast(string message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
            });
        }

        public string GetFilePath(string fileName, string baseDirectoryName = "", bool zipfile = false)
        {
            // An empty type asks for the app's base external files folder rather than a typed
            // subfolder.
            var directory = Android.App.Application.Context.GetExternalFilesDir("");
            string directoryString = directory.AbsolutePath;
            // Cuts the last path segment, so the app folders sit beside that folder, not inside
            // it.
            directoryString = directoryString.Substring(0, directoryString.LastIndexOf('/'));
            var storageDir = new Java.IO.File(Path.Combine(directoryString, Constants.Constants.RECORDINGS_DIRECTORY));
            // Each later match overwrites the earlier one, so the order sets precedence: zipfile
            // beats ".pdf", which beats ".log", and anything else stays in recordings. Contains,
            // not EndsWith, is used, so a name like "x.log.pdf" lands in reports.
            if (fileName.Contains(".log"))
            {
                storageDir = new Java.IO.File(Path.Combine(directoryString, "Log"));
            }
            if (fileName.Contains(".pdf"))
            {
                storageDir = new Java.IO.File(Path.Combine(directoryString, Constants.Constants.REPORTS_DIRECTORY));
            }
            if (zipfile)
            {
                storageDir = new Java.IO.File(Path.Combine(directoryString, Constants.Constants.RECORDINGZIPS_DIRECTORY));
            }

            // Mkdir creates one level only and reports failure by returning false, not by
            // throwing, so the result is not checked here.
            if (!storageDir.Exists())
            {
                storageDir.Mkdir();
            }

            // With an empty baseDirectoryName this resolves to storageDir itself, because Java's
            // File drops the trailing slash.
            var recordingsDir = new Java.IO.File(storageDir + "/" + baseDirectoryName);
            if (!recordingsDir.Exists())
            {
                recordingsDir.Mkdir();
            }

            var pathToStore = Path.Combine(recordingsDir.AbsolutePath, fileName);

            return pathToStore;
        }

        public string[] GetRecordingFilesFromStorage()
        {
            // An empty file name makes Path.Combine return the folder itself, so this lists the
            // top level of the recordings folder only.
            var pathToRecordings = GetFilePath("", "", false);
            return Directory.GetFiles(pathToRecordings);
        }


        public string GetDefaultSystemFont()
        {
            return "NotoSans";
        }

        public bool CheckForBluetoothScanPermissions()
        {
            // Android 12 and later split Bluetooth access into the scan and connect runtime
            // permissions, and both must be granted.
            if (DeviceInfo.Version.Major > 11)
            {
                    return ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.BluetoothScan) == global::Android.Content.PM.Permission.Granted
                               && ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.BluetoothConnect) == global::Android.Content.PM.Permission.Granted;
            }
            else
            {
                return ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.BluetoothAdmin) == global::Android.Content.PM.Permission.Granted;
            }
        }

        /// <summary>
        /// Below API 31 nothing is requested. The answer arrives later in the current activity's
        /// permission-result callback, tagged with REQUEST_BLUETOOTH.
        /// </summary>
        void IAndroidMethods.RequestBluetoothPermissions()
        {
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                ActivityCompat
                       .RequestPermissions(Platform.CurrentActivity,
                                          new string[] { Android.Manifest.Permission.BluetoothScan,
                                                       Android.Manifest.Permission.Bluetooth,
                                                       Android.Manifest.Permission.BluetoothAdmin,
                                                       Android.Manifest.Permission.BluetoothConnect },
                                          Constants.Constants.REQUEST_BLUETOOTH);
            }
        }

        /// <summary>
        /// Device OS Target Framework check. True above API 30.
        /// </summary>
        public bool CheckTargetFramework()
        {
            return (int)Build.VERSION.SdkInt > 30;
        }

        public void CloseApplication()
        {
            // Kills the app's own process at once, so no activity lifecycle callbacks run.
            int pid = global::Android.OS.Process.MyPid();
            global::Android.OS.Process.KillProcess(pid);
        }

        public void HideStatusBar(bool hide)
        {
            // The cast throws if the foreground activity is not MainActivity.
            var main = (MainActivity)Platform.CurrentActivity;
            if (hide)
            {
                main.Window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            else
            {
                main.Window.ClearFlags(WindowManagerFlags.Fullscreen);
            }
        }

        public void OpenAppSettings()
        {
            // Opens the system Bluetooth settings screen through its raw action string.
            Forms.Context.StartActivity(new Intent("android.settings.BLUETOOTH_SETTINGS"));
        }

        public string GetStore()
        {
            return "https://play.google.com/store/apps/details?id=com.obrebex.setuner";
        }
    }
}
