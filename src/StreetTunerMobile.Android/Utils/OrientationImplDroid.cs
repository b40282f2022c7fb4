/*
 * Locks the screen to portrait, or hands rotation back to the sensor, through the static
 * MainActivity.Instance, which must already be set.
 */
using StreetTunerMobile.Interfaces;

namespace StreetTunerMobile.Droid.Utils
{
    class OrientationImplDroid : IOrientation
    {
        public void LockOrientation(bool lockOrientation)
        {
            if (lockOrientation)
            {
                MainActivity.Instance.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
            else
            {
                MainActivity.Instance.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Sensor;
            }
        }
    }
}
