/*
 * Android entry activity. On creation it stores itself in the static Instance and initialises
 * Xamarin.Essentials and Xamarin.Forms with itself. It then registers the Android implementations
 * of the three shared interfaces, so DependencyService.Get can resolve them.
 */
using Android.App;
using Android.OS;
using StreetTunerMobile.Droid.DependencyServices;
using StreetTunerMobile.Droid.Utils;
using StreetTunerMobile.Interfaces;
using Xamarin.Forms;

namespace StreetTunerMobile.Droid
{
    public class MainActivity : Activity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<IAndroidMethods, AndroidMethods>();
            DependencyService.Register<IAppInfo, AppInfoDroid>();
            DependencyService.Register<IOrientation, OrientationImplDroid>();
        }
    }
}
