/*
 * Tests the Android services registered by MainActivity. Each test gets its own temporary storage
 * root through ANDROID_STORAGE and launches the activity. It then resolves IAndroidMethods and
 * checks file paths, Bluetooth permissions, window state and version info. Toasts and activity
 * starts show up as lines on standard output, which Output captures for comparison.
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Views;
using AndroidX.Core.App;
using StreetTunerMobile.Droid;
using StreetTunerMobile.Droid.DependencyServices;
using StreetTunerMobile.Droid.Utils;
using StreetTunerMobile.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace BackEnd.Tests
{
    public class AndroidTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own folder. This is why
        /// GetRecordingFilesFromStorage can be expected to list exactly one file.
        /// </summary>
        private readonly string storage = Path.Combine(Path.GetTempPath(), "android-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IAndroidMethods android;

        public AndroidTests()
        {
            // Set before the activity launches, so every path GetFilePath builds falls under this
            // test's folder.
            Environment.SetEnvironmentVariable("ANDROID_STORAGE", storage);
            Activity.Launch<MainActivity>();
            android = DependencyService.Get<IAndroidMethods>();
        }

        public void Dispose()
        {
            // Clears the API level override set by the pre-Android-12 test, so later tests see the
            // default level, where CheckTargetFramework returns true.
            Environment.SetEnvironmentVariable("ANDROID_API_LEVEL", null);
            if (Directory.Exists(storage))
            {
                Directory.Delete(storage, true);
            }
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter while the action runs. The finally block restores
        /// the console even when the action throws, so later tests still print normally.
        /// </summary>
        private static string Output(Action action)
        {
            var writer = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        [Fact]
        public void Launch_CreatesMainActivity_AndRegistersTheServices()
        {
            // Launch ran OnCreate, so Instance and the Essentials current activity must be the
            // same object.
            Assert.NotNull(MainActivity.Instance);
            Assert.Same(MainActivity.Instance, Xamarin.Essentials.Platform.CurrentActivity);
            Assert.IsType<AndroidMethods>(android);
            Assert.IsType<AppInfoDroid>(DependencyService.Get<IAppInfo>());
            Assert.NotNull(DependencyService.Get<IOrientation>());
        }

        [Fact]
        public void ShowToast_AndShowShortToast_ShowTheText()
        {
            string shown = Output(() =>
            {
                android.ShowToast("Connected");
                android.ShowShortToast("Saved");
            });

            // Both toast lengths print the same "Toast: text" line.
            Assert.Equal("Toast: Connected" + Environment.NewLine + "Toast: Saved" + Environment.NewLine, shown);
        }

        [Fact]
        public void GetFilePath_StoresRecordings_AndGetRecordingFilesFromStorage_ListsThem()
        {
            string path = android.GetFilePath("trip.csv");
            File.WriteAllText(path, "rpm");

            // With no base directory and no zip flag, the file goes into Recordings under the
            // app's data folder.
            Assert.Equal(Path.Combine(storage, "Android/data/com.obrebex.setuner/Recordings/trip.csv"), path);
            Assert.Equal(new[] { path }, android.GetRecordingFilesFromStorage());
        }

        [Fact]
        public void GetFilePath_ChoosesTheFolderByKind_AndCreatesTheSubFolder()
        {
            string app = Path.Combine(storage, "Android/data/com.obrebex.setuner");

            // The folder follows the file kind: .log goes to Log, .pdf to Reports, and the zip
            // flag to RecordingZips. The base directory becomes a subfolder, and that subfolder is
            // created.
            Assert.Equal(Path.Combine(app, "Log/day1/app.log"), android.GetFilePath("app.log", "day1"));
            Assert.Equal(Path.Combine(app, "Reports/day1/report.pdf"), android.GetFilePath("report.pdf", "day1"));
            Assert.Equal(Path.Combine(app, "RecordingZips/day1/trip.zip"), android.GetFilePath("trip.zip", "day1", true));
            Assert.True(Directory.Exists(Path.Combine(app, "RecordingZips/day1")));
        }

        [Fact]
        public void BluetoothPermissions_FromAndroid12_NeedScanAndConnect_AndAreRequested()
        {
            // Only BluetoothAdmin is granted first, to show that it is not enough from Android 12
            // on.
            ActivityCompat.RequestPermissions(MainActivity.Instance, new[] { Manifest.Permission.BluetoothAdmin }, 0);
            Assert.True(android.CheckTargetFramework());
            Assert.False(android.CheckForBluetoothScanPermissions());

            android.RequestBluetoothPermissions();

            Assert.True(android.CheckForBluetoothScanPermissions());
            // On Android 12 and later, OpenAppSettings opens the Bluetooth settings screen.
            Assert.Equal("StartActivity: android.settings.BLUETOOTH_SETTINGS" + Environment.NewLine, Output(android.OpenAppSettings));
        }

        [Fact]
        public void BluetoothPermissions_BeforeAndroid12_NeedAdmin_AndAreNotRequested()
        {
            // API level 30 makes CheckTargetFramework false. RequestBluetoothPermissions then
            // grants nothing, and BluetoothAdmin alone is enough.
            Environment.SetEnvironmentVariable("ANDROID_API_LEVEL", "30");
            Assert.False(android.CheckTargetFramework());

            android.RequestBluetoothPermissions();
            Assert.False(android.CheckForBluetoothScanPermissions());
            ActivityCompat.RequestPermissions(MainActivity.Instance, new[] { Manifest.Permission.BluetoothAdmin }, 0);

            Assert.True(android.CheckForBluetoothScanPermissions());
        }

        [Fact]
        public void HideStatusBar_AndLockOrientation_SetTheWindow()
        {
            var orientation = DependencyService.Get<IOrientation>();

            android.HideStatusBar(true);
            orientation.LockOrientation(true);
            Assert.Equal(WindowManagerFlags.Fullscreen, MainActivity.Instance.Window.Flags);
            Assert.Equal(ScreenOrientation.Portrait, MainActivity.Instance.RequestedOrientation);

            // Passing false clears the fullscreen flag entirely and returns orientation to Sensor.
            android.HideStatusBar(false);
            orientation.LockOrientation(false);
            Assert.Equal((WindowManagerFlags)0, MainActivity.Instance.Window.Flags);
            Assert.Equal(ScreenOrientation.Sensor, MainActivity.Instance.RequestedOrientation);
        }

        [Fact]
        public void AppInfo_GivesTheVersions_FromTheAssemblyAndTheManifest()
        {
            var appInfo = DependencyService.Get<IAppInfo>();

            // The app version comes from the assembly version; the software version comes from the
            // manifest.
            Assert.Equal(typeof(MainActivity).Assembly.GetName().Version.ToString(), appInfo.GetAppVersion());
            Assert.Equal("1.0", appInfo.GetSoftwareVersionNumber());
        }
    }
}
