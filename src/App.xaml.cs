/*
 * Bootstraps the Xamarin.Forms app and chooses its first page. The constructor reads the app
 * version, registers the Syncfusion license, sets the status bar, hooks connectivity events and
 * subscribes to push-token and notification messages before any page is built. A stored session is
 * deserialized into UserDetails and opens the master-detail menu; an empty session or any
 * exception opens LoginPage instead. Each connectivity change runs ManageNetworkAvailability,
 * which shows an online or offline toast. ClearMemory wipes persistent storage but keeps the push
 * token.
 */
using System;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Acr.UserDialogs;
using belvaLio.Pages;
using belvaLio.Models;
using belvaLio.Common;
using belvaLio.Manager;
using belvaLio.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Licensing;

[assembly: ResolutionGroupName("BytePoets")]
namespace belvaLio
{
    public partial class App : Application
    {
        public static string AppVersion { set; get; }
        public static LoginModel UserDetails { set; get; }
        /// <summary>
        /// Set by the "PushToken" message and also saved under "token", the key ClearMemory
        /// preserves.
        /// </summary>
        public static string DeviceToken = string.Empty;
        public static String selectedSchool { get; set; }
        /// <summary>
        /// Starts with an empty message and is replaced with a new config on every connectivity
        /// change.
        /// </summary>
        ToastConfig toastConfig;

        public App()
        {
            toastConfig = new ToastConfig("");
            InitializeComponent();
            AppVersion = CrossDeviceInfo.Current.AppVersion;
            /*
             *  This line will provide you the license key for using Syncfusion control in your Xamarin.Forms application.
             *  You can refer the help documentation link for getting the license key - https://help.syncfusion.com/common/essential-studio/licensing/license-key
             */
            SyncfusionLicenseProvider.RegisterLicense(ServiceConstants.SyncfusionLicenseKey);
            DependencyService.Get<IUserInterface>().SetStatusBar(Palette.AltTheme, true);

            CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // Both handlers marshal to the main thread, so messages sent from other threads can
            // still update state and the UI.
            MessagingCenter.Subscribe<string>(this, "PushToken", (token) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DeviceToken = token;
                    PersistentStorage.Save("token", token);
                });
            });

            // The alert is shown on whichever page is MainPage when the message arrives.
            MessagingCenter.Subscribe<Notification>(this, "NotificationData", (data) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await MainPage.DisplayAlert(data.Title, data.Message, "OK");
                });
            });

            // Any failure while reading or deserializing the session falls through to the login
            // page.
            try
            {
                string getSessionDetail = SessionManager.getSessionDetail();
                // An empty session shows the login page.
                if (!String.IsNullOrEmpty(getSessionDetail))
                {
                    UserDetails = JsonConvert.DeserializeObject<LoginModel>(getSessionDetail);
                }
                else
                {
                    MainPage = new LoginPage();
                    // Returning here skips building the menu.
                    return;
                }

				// BusListInfo is the root of the navigation stack in the detail pane, with the
				// menu in the master pane.
				MainMenuMasterPage masterPage = new MainMenuMasterPage();
                NavigationPage navigationPage = new NavigationPage(new BusListInfo());
                MainMenuPage mainMenuPage = new MainMenuPage
                {
                    Master = masterPage,
                    Detail = navigationPage,
                };
                MainPage = mainMenuPage;
            }
            catch (Exception)
            {
				MainPage = new LoginPage();
            }
		}

        /// <summary>
        /// Both platform keys go in one "ios=...;android=..." string, and Analytics and Crashes are
        /// enabled.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=" + ServiceConstants.AppCenterKey_ios
                  + ";android=" + ServiceConstants.AppCenterKey_android
                  , typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {

        }

        public static void ClearMemory()
        {
            // The token is read before Clear and written back afterwards. If no token is stored,
            // an empty string is saved.
            string tokenData = string.Empty;
            if (PersistentStorage.Load("token") != null && !string.IsNullOrEmpty(PersistentStorage.Load("token")))
            {
                tokenData = PersistentStorage.Load("token");
            }
            PersistentStorage.Clear();
            PersistentStorage.Save("token", tokenData);
        }

        void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            ManageNetworkAvailability();
        }

        void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ManageNetworkAvailability();
        }

        /// <summary>
        /// This is async void because it runs from event handlers, so callers cannot await it or
        /// catch its exceptions. Online means IsConnected and RemoteHost reachable on port 443
        /// within 5000 ms; anything else counts as offline.
        /// </summary>
        async void ManageNetworkAvailability()
        {
			if (CrossConnectivity.Current.IsConnected &&
				await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000))
			{
                // The previous config is toasted and its returned handle disposed before a new
                // five-second top toast replaces it.
                Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig).Dispose();
                toastConfig = new ToastConfig("\tInternet Connected.");
                toastConfig.SetBackgroundColor(Xamarin.Forms.Color.Green);
                toastConfig.SetPosition(ToastPosition.Top);
                toastConfig.SetDuration(5000);
                Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
			}
			else
			{
                // Clears the busy indicator on the current page.
                MainPage.IsBusy = false;
				Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig).Dispose();
                toastConfig = new ToastConfig("\tNo Internet, App is working in offline mode.");
                toastConfig.SetBackgroundColor(Xamarin.Forms.Color.Red);
                toastConfig.SetPosition(ToastPosition.Top);
                toastConfig.SetDuration(5000);
                Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
            }
        }
    }
}
