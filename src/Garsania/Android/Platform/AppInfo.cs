/*
 * Reads the installed package's version details from the Android package manager for shared UI
 * code, and falls back to fixed values when the lookup throws.
 */
using Android.App;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.AppInfo))]
namespace Garsania.Android.Platform
{
    public class AppInfo : IAppInfo
    {
        public AppInfo()
        {
        }

        public string AppVersion
        {
            get
            {
                try
                {
                    global::Android.Content.Context context = Application.Context;
                    string appVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                    int appBuildVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;

                    // Joins version name and version code, so name 1.4 with code 27 gives 1.4.27;
                    // any exception yields an empty string instead.
                    return appVersion + "." + appBuildVersion;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public int AppBuildNumber
        {
            get
            {
                try
                {
                    global::Android.Content.Context context = Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
                }
                catch
                {
                    // Callers can treat -1 as no build number available.
                    return -1;
                }
            }
        }
    }
}
