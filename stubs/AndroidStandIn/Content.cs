// Stand-in for Android's application, activity and context classes, its permissions and its
// shared storage. The activity's display size and the permissions its manifest requests come
// from whoever creates it, as the phone and the app's manifest give them on a device.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";

        public Java.Lang.Object? GetSystemService(string name) =>
            name == CameraService ? new Android.Hardware.Camera2.CameraManager() : null;
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Context Context { get; } = new();
    }

    public class Activity(int widthPixels, int heightPixels, params string[] requestedPermissions) : Context
    {
        public IWindowManager? WindowManager { get; } = new WindowManagerImpl(new Display(widthPixels, heightPixels));

        public Resources Resources { get; } = new(new DisplayMetrics { WidthPixels = widthPixels, HeightPixels = heightPixels });

        public PackageManager PackageManager { get; } = new(requestedPermissions);

        public string PackageName => AppDomain.CurrentDomain.FriendlyName;

        /// <summary>Shows the view full screen, where it is laid out at the display's size.</summary>
        public void SetContentView(View? view) => view?.OnLaidOut(widthPixels, heightPixels);
    }
}

namespace Android.Content.Res
{
    public class Resources(DisplayMetrics displayMetrics) : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics => displayMetrics;
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        Permissions = 4096
    }

    public class PackageInfo : Java.Lang.Object
    {
        public IList<string>? RequestedPermissions { get; init; }
    }

    public class PackageManager(string[] requestedPermissions) : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new() { RequestedPermissions = flags.HasFlag(PackageInfoFlags.Permissions) ? requestedPermissions : null };
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>No one is here to answer a permission prompt, so nothing is asked.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object;

    public class Handler : Java.Lang.Object;

    public static class Environment
    {
        public const string DirectoryMovies = "Movies";

        /// <summary>The shared storage is rooted at EXTERNAL_STORAGE, else at a folder under the temp directory.</summary>
        public static Java.IO.File? GetExternalStoragePublicDirectory(string? type)
        {
            string root = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") is { Length: > 0 } storage
                ? storage
                : Path.Combine(Path.GetTempPath(), "AndroidStandIn", "storage");
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(root, type ?? "")).FullName);
        }
    }
}
