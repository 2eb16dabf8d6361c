// Stands in for android.content.pm.PackageManager: the installed app's manifest (package, version, application meta-data).
using System.Linq;
using System.Reflection;
using Android.OS;
using Android.StandIn;

namespace Android.Content.PM
{
    [System.Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public partial class PackageManager : Java.Lang.Object
    {
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Host.Manifest.For(packageName);
            return new ApplicationInfo { PackageName = manifest.Package, MetaData = flags.HasFlag(PackageInfoFlags.MetaData) ? new Bundle(manifest.MetaData) : null };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Host.Manifest.For(packageName);
            return new PackageInfo { PackageName = manifest.Package, VersionName = manifest.VersionName, VersionCode = manifest.VersionCode };
        }

        /// <summary>The app's own launcher activity; other apps are not installed on this phone.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = packageName == Host.Manifest.Package
                ? Host.Application?.GetType().Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true)
                : null;
            // The intent has no launcher category and no new-task flag, both of which Android's
            // launch intent carries, so starting it from a context that is not an activity throws
            // here.
            return launcher == null ? null : new Intent(Host.Application, launcher).SetAction("android.intent.action.MAIN");
        }

        public partial class NameNotFoundException : System.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public partial class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public Bundle MetaData { get; set; }
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}
