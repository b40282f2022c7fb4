/*
 * Reports app details: the assembly version, the package's versionName, which can differ from it,
 * and the address of the bundled EULA asset page.
 */
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using StreetTunerMobile.Interfaces;

namespace StreetTunerMobile.Droid.Utils
{
    public class AppInfoDroid : IAppInfo
    {
        public string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetEulaUri()
        {
            return "file:///android_asset/EULA_EN.html";
        }

        /// <summary>
        /// Get the Software Version Number  (App Version number)
        /// </summary>
        /// <returns>string Software Version Number</returns>
        public string GetSoftwareVersionNumber()
        {
            var context = global::Android.App.Application.Context;
            // Flags value 0 asks for basic package info only.
            var pinfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            return pinfo.VersionName;
        }
    }

}
