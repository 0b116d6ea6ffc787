// Stand-in for Android.Content.Context and Intent: the application context a host creates over an assets folder and a data folder; it keeps its theme, records the activities started and answers runtime permissions as the host says.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Views.Accessibility;

namespace Android.Content
{
    public class Context
    {
        public const string LocationService = "location";
        public const string AccessibilityService = "accessibility";

        private readonly Dictionary<string, object> _systemServices;
        private readonly List<Intent> _startedActivities = new List<Intent>();
        private readonly HashSet<string> _grantedPermissions = new HashSet<string>();
        private readonly HashSet<string> _deniedPermissions = new HashSet<string>();

        /// <summary>
        /// The host gives the folder holding the app's bundled assets and the folder that serves
        /// as the app's private data folder; the data folder is created if missing, as the device
        /// does on install.
        /// </summary>
        public Context(string assetsFolder, string filesFolder)
        {
            Assets = new AssetManager(assetsFolder);
            FilesDir = Directory.CreateDirectory(filesFolder).FullName;
            _systemServices = new Dictionary<string, object>
            {
                [LocationService] = new LocationManager(),
                [AccessibilityService] = new AccessibilityManager()
            };
        }

        public Context ApplicationContext => this;

        public AssetManager Assets { get; }

        public string FilesDir { get; }

        public int ThemeResId { get; private set; }

        /// <summary>
        /// What the user answers when the app asks for a permission; set by the host.
        /// </summary>
        public Permission PermissionAnswer { get; set; } = Permission.Denied;

        public IList<Intent> StartedActivities
        {
            get
            {
                lock (_startedActivities)
                    return _startedActivities.ToList();
            }
        }

        public void SetTheme(int resId)
        {
            ThemeResId = resId;
        }

        public object GetSystemService(string name)
        {
            return _systemServices[name];
        }

        public void StartActivity(Intent intent)
        {
            lock (_startedActivities)
                _startedActivities.Add(intent);
            Console.WriteLine($"[Activity] {intent.Action} {intent.Data}");
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (_grantedPermissions)
                return _grantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// True once the user has refused the permission, as Android says after a denial.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            lock (_grantedPermissions)
                return _deniedPermissions.Contains(permission);
        }

        /// <summary>
        /// The user answers every permission asked with PermissionAnswer; the results come back in
        /// the order asked.
        /// </summary>
        public Permission[] RequestPermissions(string[] permissions)
        {
            lock (_grantedPermissions)
            {
                foreach (var permission in permissions)
                {
                    Console.WriteLine($"[Permission] {permission}: {PermissionAnswer}");
                    if (PermissionAnswer == Permission.Granted)
                    {
                        _grantedPermissions.Add(permission);
                        _deniedPermissions.Remove(permission);
                    }
                    else
                    {
                        _deniedPermissions.Add(permission);
                    }
                }
                return permissions.Select(CheckSelfPermission).ToArray();
            }
        }
    }

    public class Intent
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, string data = null)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; }

        public string Data { get; }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        private readonly string _folder;

        internal AssetManager(string folder)
        {
            _folder = folder;
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(_folder, fileName));
        }
    }
}
