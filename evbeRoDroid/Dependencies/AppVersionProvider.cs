/*
 * Reports the app version as the package's version name and version code joined by a dot, e.g.
 * name "1.4" with code 12 gives "1.4.12", read afresh on every get.
 */
using Android.Content.PM;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;

namespace evbeRo.Droid.Dependencies
{
    // Get App Version
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                var context = global::Android.App.Application.Context;
                PackageInfo info = context.PackageManager.GetPackageInfo
                    (context.PackageName, 0);

                string version = info.VersionName +
                    "." + info.VersionCode.ToString();

                return version;
            }
        }
    }
}
