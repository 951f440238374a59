// Stand-in for the Plugin.Permissions package (not served here): the phone's permission store, where the user accepts every request.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only Location exists here, while the library's enum lists many permissions.
    /// </summary>
    public enum Permission { Location }

    /// <summary>
    /// The library also has Denied, Disabled and Restricted, which this stub never returns because
    /// a request here always grants.
    /// </summary>
    public enum PermissionStatus { Unknown, Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location)
        {
        }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new PermissionsImplementation();
    }

    // Each permission is Unknown until requested, then Granted; no rationale is due before the first request.
    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            lock (statuses)
            {
                statuses.TryGetValue(new T().Permission, out var status);
                return Task.FromResult(status);
            }
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            lock (statuses)
            {
                statuses[permission] = PermissionStatus.Granted;
            }
            Console.WriteLine("[permission] " + permission + " granted");
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
