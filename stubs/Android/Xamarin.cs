// Stand-in for Xamarin.Essentials and Xamarin.Forms, which are not served here: the app framework that hosts
// this code. The main thread is the caller's; DeviceInfo.Version follows the stand-in device's API level;
// DependencyService hands out one instance of each registered type.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }

    public static class DeviceInfo
    {
        // Android 9 is API 28, ..., 12 is API 31 and 32, 13 is API 33, ...
        public static Version Version
        {
            get
            {
                int api = (int)Build.VERSION.SdkInt;
                return new Version(api > 31 ? api - 20 : api - 19, 0);
            }
        }
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
        }
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            registered[typeof(T)] = typeof(TImpl);
            instances.Remove(typeof(T));
        }

        public static T Get<T>() where T : class
        {
            if (!instances.TryGetValue(typeof(T), out object instance) && registered.TryGetValue(typeof(T), out Type type))
                instances[typeof(T)] = instance = Activator.CreateInstance(type, true);
            return (T)instance;
        }
    }
}
