// Stand-in for Android.Manifest, Android.Provider.Settings and Android.OS.Build: the permission and settings names the app asks for, and the device description, here the machine the stand-in runs on.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.OS
{
    public static class Build
    {
        public static string Model => System.Environment.MachineName;

        public static class VERSION
        {
            public static string Release => System.Environment.OSVersion.VersionString;
        }
    }
}
