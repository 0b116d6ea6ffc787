/*
 * Abstracts platform permission handling behind async calls: checking a permission's status,
 * asking whether to show a rationale, requesting several permissions at once, and opening app
 * settings.
 */
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IPlatformPermissionsService
    {

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}
