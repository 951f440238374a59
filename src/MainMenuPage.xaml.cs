/*
 * Shell page whose master menu list picks what shows in the detail pane. On appearing it applies
 * the Android status-bar colour, turns off the swipe gesture on iOS, uses popover mode on UWP and
 * attaches the list's selection handler. A selected item's Id either builds a new page, wrapped in
 * a themed NavigationPage as the detail, or starts sign-out. Sign-out keeps the saved email across
 * App.ClearMemory and makes LoginPage the app's main page.
 */
using System;

using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using belvaLio.Pages;
using belvaLio.Services;
using belvaLio.Common;
using belvaLio.Pages.MyIdCardPage;
using belvaLio.Pages.ProfilePage;

namespace belvaLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : MasterDetailPage
    {
        public MainMenuPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == "Android")
            {
                DependencyService.Get<IUserInterface>().SetStatusBar(Palette.AltTheme, true);
            }
            base.OnAppearing();

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                IsGestureEnabled = false;
            }

            // OnAppearing can run more than once, so the handler is removed before being added
            // again; otherwise each return to the page would add another subscription and one tap
            // would run OnItemSelected several times.
            MainMenuMasterPage.ListView.ItemSelected -= OnItemSelected;
            MainMenuMasterPage.ListView.ItemSelected += OnItemSelected;

            if (Device.RuntimePlatform == "UWP")
            {
                this.MasterBehavior = MasterBehavior.Popover;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Both branches make the same call, so on Android any change of IsPresented reapplies the
        /// same status-bar colour.
        /// </summary>
        void Handle_IsPresentedChanged(object sender, EventArgs e)
        {

            if (Device.RuntimePlatform == "Android" && IsPresented == false)
            {
                DependencyService.Get<IUserInterface>().SetStatusBar(Palette.AltTheme, true);
            }

            if (Device.RuntimePlatform == "Android" && IsPresented == true)
            {
                DependencyService.Get<IUserInterface>().SetStatusBar(Palette.AltTheme, true);
            }
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MainMenuPageItems;
            
            if (item != null)
            {
                Page loadPage = null;

                switch (item.Id)
                {
                    // Ids 0 to 3 create a page. Id 4 leaves loadPage null, so Detail stays as it
                    // was. Any other Id returns before the menu is closed or the selection is
                    // reset.
                    case 0:
                        loadPage = new BusListInfo { Title = "Select Your Bus/Van" };
                        break;

                    case 1:
                        loadPage = new Pages.DataPages.AttendanceTrack { Title = "My Attendance Track" };
                        break;

                    case 2:
                        // The title reads App.UserDetails.passenger.name.
                        loadPage = new MyIdCardPage { Title = App.UserDetails.passenger.name + "'s Card" };
                        break;

                    case 3:
                        loadPage = new Pages.ProfilePage.Profile { Title = App.UserDetails.passenger.name + "'s Profile" };
                        break;

                    case 4:
                        Logout();
                        break;

                    default:
                        return;
                }


                if (loadPage != null)
                {
                    NavigationPage navigationPage = new NavigationPage(loadPage)
                    {
                        BarTextColor = Color.White,
                        BarBackgroundColor = Palette.AltTheme
                    };
                    Detail = navigationPage;
                }
                DependencyService.Get<IUserInterface>().SetStatusBar(Palette.AltTheme, true);
                IsPresented = false;
                // Clearing the selection lets the same item be tapped again. It also raises
                // ItemSelected with a null item, which the null check above ignores.
                MainMenuMasterPage.ListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Logout is async void, so OnItemSelected goes on to close the menu without waiting for
        /// the answer.
        /// </summary>
        async void Logout()
        {
            if (await DisplayAlert(ServiceConstants.ApplicationName, "Are you sure want to sign out?", "Sign Out", "No") == true)
            {
                // The email is read before ClearMemory and written back after it, so it outlasts
                // the wipe.
                string emailSaved = Manager.SessionManager.getEmail();
                App.ClearMemory();
                Manager.SessionManager.setEmail(emailSaved);
                App.Current.MainPage = new LoginPage();
            }
        }
    }
}
