// Stand-in for the Xam.Plugin.DeviceInfo package (not served here): reports the running app's version.
using System.Reflection;
using Plugin.DeviceInfo.Abstractions;
using Xamarin.Forms;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string AppVersion { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    // The app is the assembly of the running Application (else the entry program), as Major.Minor.Build.
    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string AppVersion
        {
            get
            {
                var app = Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
                return app?.GetName().Version?.ToString(3) ?? "0.0.0";
            }
        }
    }
}
