// Stand-ins for Plugin.Permissions and Xam.Plugin.Geolocator: the location permission (a request
// grants it, as a user tapping Allow) and whether location is switched on.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location }

    /// <summary>
    /// Only Unknown and Granted exist here, while Plugin.Permissions also has Denied, Disabled and
    /// Restricted, so this stub never reports a refusal.
    /// </summary>
    public enum PermissionStatus { Unknown, Granted }
}

namespace Plugin.Permissions
{
    public class Permissions
    {
        readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            _granted.UnionWith(permissions);
            return Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }

    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }
}

namespace Plugin.Geolocator
{
    public class Geolocator
    {
        public bool IsGeolocationEnabled { get; set; } = true;
    }

    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }
}
