// Stands in for Plugin.Permissions' CrossPermissions: every permission is granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static readonly IPermissions _current = new PermissionsImpl();

        public static IPermissions Current
        {
            get { return _current; }
        }

        private class PermissionsImpl : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                {
                    results[permission] = PermissionStatus.Granted;
                }
                return Task.FromResult(results);
            }
        }
    }
}
