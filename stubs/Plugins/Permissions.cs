// Stand-in for Plugin.Permissions.Abstractions: the permission and status enums the app's permission services pass around.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}
