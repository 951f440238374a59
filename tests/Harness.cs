using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Reflection;
using belvaLio.Manager;
using Microsoft.AspNetCore.Builder;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using PhoneHead = Phone.Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belvaLio.Tests
{
    // One phone and one web service for the whole run: each test starts a fresh service and a fresh App
    // on a phone with an empty store and its network on.
    static class Harness
    {
        public const string Url = "http://127.0.0.1:443/fleet/api/";
        static WebApplication api;

        static Harness()
        {
            Environment.SetEnvironmentVariable("PHONE_PREFERENCES", Path.Combine(Path.GetTempPath(), "belvaLio-tests", "preferences.json"));
        }

        public static App Start(string phone = null)
        {
            api?.StopAsync().Wait();
            api = FleetApi.FleetApiHost.Start("http://127.0.0.1:443");
            Network(true);
            Plugin.Permissions.CrossPermissions.Current = new Plugin.Permissions.PermissionsImplementation();
            Preferences.Clear();
            if (phone != null)
                StoreSession(phone);
            return Restart();
        }

        // A new start of the app on the same phone, with what it stored; the app's statics start anew as
        // in a new process.
        public static App Restart()
        {
            App.UserDetails = null;
            App.DeviceToken = string.Empty;
            PhoneHead.ClearLines();
            return PhoneHead.Start(Url);
        }

        // What a login stores: the service's reply as the session, and the phone number.
        static void StoreSession(string phone)
        {
            var reply = Post("passenger_login", new Dictionary<string, string> { { "phone", phone }, { "uuid", "test" } });
            SessionManager.setSessionDetail(reply);
            SessionManager.setEmail(phone);
        }

        public static void Network(bool on) => PhoneHead.Network(on);

        public static T On<T>(Func<T> function) => PhoneHead.Invoke(function);
        public static void On(Action action) => PhoneHead.Invoke(action);
        public static void WaitFor(Func<bool> condition) => PhoneHead.WaitFor(condition);
        public static void WaitForLine(string text) => PhoneHead.WaitForLine(text);
        public static bool Shown(string text) => PhoneHead.Lines.Any(l => l.Contains(text));

        public static Page Detail(App app) => On(() => ((NavigationPage)((FlyoutPage)app.MainPage).Detail).CurrentPage);

        // A fetch the test makes itself, as another phone of the same passenger would.
        public static string Post(string endpoint, Dictionary<string, string> fields)
        {
            return new HttpClient().PostAsync(Url + "index.php?admin/" + endpoint, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public static void Tap(View view) => On(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
    }

    // The Device.StartTimer loops that still run among those started since Count(), as the platform sees them.
    public class Loops : DispatchProxy
    {
        static readonly HashSet<object> live = new HashSet<object>();
        IPlatformServices platform;

        public static int Live => Harness.On(() => live.Count);

        public static void Count()
        {
            if (!(Device.PlatformServices is Loops))
            {
                var proxy = Create<IPlatformServices, Loops>();
                ((Loops)(object)proxy).platform = Device.PlatformServices;
                Device.PlatformServices = proxy;
            }
            Harness.On(() => live.Clear());
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IPlatformServices.StartTimer))
            {
                var (tick, loop) = ((Func<bool>)args[1], new object());
                live.Add(loop);
                args[1] = (Func<bool>)(() =>
                {
                    if (tick())
                        return true;
                    live.Remove(loop);
                    return false;
                });
            }
            return method.Invoke(platform, args);
        }
    }
}
