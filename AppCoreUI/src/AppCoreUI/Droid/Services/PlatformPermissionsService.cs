/*
 * Answers the shared permission interface through the context's synchronous permission calls,
 * returning each answer as an already-completed task. Each app permission is translated to an
 * Android permission name through the map; a permission with no entry makes the lookup throw
 * KeyNotFoundException, and only Location has one. Any Android result other than Granted is
 * reported as Denied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using AppCore.Services;
using Plugin.Permissions.Abstractions;
using DevicePermission = Android.Content.PM.Permission;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Checks and asks for runtime permissions through the application context.
    /// </summary>
    public class PlatformPermissionsService : IPlatformPermissionsService
    {
        /// <summary>
        /// The Android permission each app permission stands for.
        /// </summary>
        private static readonly Dictionary<Permission, string> AndroidPermissions = new Dictionary<Permission, string>
        {
            [Permission.Location] = Android.Manifest.Permission.AccessFineLocation
        };

        private readonly Context _context;

        public PlatformPermissionsService(Context context)
        {
            _context = context;
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            // This is true once the user has refused the permission, so a caller can explain
            // before asking again.
            return Task.FromResult(_context.ShouldShowRequestPermissionRationale(AndroidPermissions[permission]));
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(ToStatus(_context.CheckSelfPermission(AndroidPermissions[permission])));
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = _context.RequestPermissions(permissions.Select(permission => AndroidPermissions[permission]).ToArray());
            // Statuses are paired with permissions by position, so the context must return results
            // in request order. A permission passed twice makes ToDictionary throw
            // ArgumentException.
            return Task.FromResult(permissions
                .Select((permission, index) => new { permission, status = ToStatus(results[index]) })
                .ToDictionary(result => result.permission, result => result.status));
        }

        public bool OpenAppSettings()
        {
            _context.StartActivity(new Intent(Settings.ActionApplicationDetailsSettings));
            return true;
        }

        private static PermissionStatus ToStatus(DevicePermission permission)
        {
            return permission == DevicePermission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
    }
}
