// Stand-in for the Xam.Plugin.Connectivity package (not served here): the phone's network, switched on/off, with real TCP reachability checks.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Empty here, whereas the library's arguments carry IsConnected, so handlers in this stub can
    /// learn the state only from the connectivity object's IsConnected.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    /// <summary>
    /// The library's interface also has members such as ConnectionTypes and IsReachable; this stub
    /// keeps only these four.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port, int msTimeout);
        event ConnectivityChangedEventHandler ConnectivityChanged;
        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    // The network starts on; SetConnected switches it and raises both events on the caller's thread.
    public class ConnectivityImplementation : IConnectivity
    {
        volatile bool connected = true;

        public bool IsConnected => connected;

        public event ConnectivityChangedEventHandler ConnectivityChanged;
        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        public void SetConnected(bool value)
        {
            if (connected == value)
                return;
            connected = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs());
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs());
        }

        public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
        {
            if (!connected)
                return false;
            var client = new TcpClient();
            try
            {
                var connect = client.ConnectAsync(host, port);
                var done = await Task.WhenAny(connect, Task.Delay(msTimeout)).ConfigureAwait(false);
                _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                return done == connect && connect.Status == TaskStatus.RanToCompletion;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }
    }
}
