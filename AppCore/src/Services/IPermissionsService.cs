/*
 * Permission checks: reading a status, testing granted or denied, requesting with an optional
 * rationale title and message, asking whether to request, and prompting toward app settings.
 */
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IPermissionsService
    {
        Task<PermissionStatus> GetPermissionStatusAsync(Permission permission);
        Task<bool> PermissionGrantedAsync(Permission permission);
        Task<bool> PermissionDeniedAsync(Permission permission);
        Task<bool> RequestPermissionAsync(Permission permission, string permissionRationaleTitle = null, string permissionRationaleMessage = null);
        Task<bool> DisplayAppSettingsPromptAsync(Permission permission, string promptTitle, string promptMessage);
        Task<bool> ShouldRequestPermissionAsync(Permission permission);
    }
}
