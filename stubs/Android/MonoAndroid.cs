// Stand-in for Mono.Android (Android.*, Java.IO), which is not served here: the Android device hosts this code.
// Only the members that the app's Android layer calls. It behaves as a device with the app installed:
// - the app's package name and versionName come from the AndroidManifest.xml beside the program;
// - external storage lies under the folder that ANDROID_STORAGE names (default: android-storage in the temp folder);
// - the API level is ANDROID_API_LEVEL (default 31, Android 12);
// - permissions start denied; a request grants those that the manifest declares, as a user who allows them;
// - a toast prints its text, StartActivity prints the intent's action, KillProcess ends the process;
// - Activity.Launch is the host's side: it starts the app afresh and creates the activity (OnCreate).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Android.App
{
    public class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();
        public ScreenOrientation RequestedOrientation { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var declared = AppManifest.Elements("uses-permission").Select(p => (string)p.Attribute(AndroidNamespace + "name"));
            Granted.UnionWith(permissions.Intersect(declared));
        }

        public static T Launch<T>() where T : Activity, new()
        {
            Granted.Clear();
            var activity = new T();
            activity.OnCreate(null);
            return activity;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static readonly HashSet<string> Granted = new HashSet<string>();
        internal static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";
        internal static XElement AppManifest => XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => (string)AppManifest.Attribute("package");
        public PackageManager PackageManager => new PackageManager();

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var root = Environment.GetEnvironmentVariable("ANDROID_STORAGE") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-storage");
            var directory = System.IO.Path.Combine(root, "Android", "data", PackageName, "files", type);
            Directory.CreateDirectory(directory);
            return new Java.IO.File(directory);
        }

        public Permission CheckSelfPermission(string permission)
        {
            return Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        public void StartActivity(Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent.Action);
        }
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        Sensor = 4
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = (string)Context.AppManifest.Attribute(Context.AndroidNamespace + "versionName") };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Environment.GetEnvironmentVariable("ANDROID_API_LEVEL") ?? "31");
        }
    }

    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public static void KillProcess(int pid)
        {
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("Toast: " + text);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public bool Exists()
        {
            return Directory.Exists(path) || System.IO.File.Exists(path);
        }

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
                return false;
            Directory.CreateDirectory(path);
            return true;
        }

        public override string ToString()
        {
            return path;
        }
    }
}
