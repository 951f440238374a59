/*
 * Builds the side-menu page that shows the signed-in user's photo, name and email, a fixed list of
 * five menu entries, and the app version. The constructor inflates the XAML, exposes the list view
 * through a static field, then fills the user data and the version label. MenuItems is static and
 * is replaced with a new collection each time LoadUserData runs.
 */
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace belvaLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuMasterPage : ContentPage
    {
        /// <summary>
        /// Static, so each new page overwrites it and it points at the most recently built page's
        /// list.
        /// </summary>
        public static ListView ListView;

        public static ObservableCollection<MainMenuPageItems> MenuItems { get; set; }



        public MainMenuMasterPage()
        {
            InitializeComponent();

            // Must come after InitializeComponent, because listView is not assigned until the XAML
            // has loaded.
            ListView = this.listView;
            LoadUserData();
            Version.Text = "App Version: v" + App.AppVersion;

        }
        public void LoadUserData()
        {

            // The photo URL is the service base plus the unit logo; App.UserDetails, unit and
            // passenger must be set before this page is built.
            // Cached for one day (TimeSpan of 1 day, 0 h, 0 m, 0 s), so a changed photo at the
            // same URL can show late.
            UserImage.Source = new UriImageSource
            {
                Uri = new System.Uri(Common.ServiceConstants.userphotoURL + App.UserDetails.unit.logo),
                CachingEnabled = true,
                CacheValidity = new System.TimeSpan(1, 0, 0, 0)
            };
            UserName.Text = App.UserDetails.passenger.name;
            // The email comes from the session manager, not from App.UserDetails.
            UserId.Text = Manager.SessionManager.getEmail();


            //Menu Items
            MenuItems = new ObservableCollection<MainMenuPageItems>();
            // The list view shows these entries ordered by Id, so Id sets the display order.
            // Entries with equal Ids would keep the order in which they were added, because
            // OrderBy is stable.
            MenuItems.Add(new MainMenuPageItems { Id = 0, Title = "Venue Tracking", bgcolor=Color.LightYellow, IconSource = Helpers.Helpers.GetImageFromResource("Assets/distance.png") });
            MenuItems.Add(new MainMenuPageItems { Id = 1, Title = "My Attendance Track", bgcolor=Color.LightYellow, IconSource = Helpers.Helpers.GetImageFromResource("Assets/distance.png") });
            MenuItems.Add(new MainMenuPageItems { Id = 2, Title = "My Card", bgcolor=Color.LightCoral, IconSource = Helpers.Helpers.GetImageFromResource("Assets/id.png") });
            MenuItems.Add(new MainMenuPageItems { Id = 3, Title = "Profile", bgcolor=Color.LightCoral, IconSource = Helpers.Helpers.GetImageFromResource("Assets/profile.png") });
            MenuItems.Add(new MainMenuPageItems { Id = 4, Title = "Logout", bgcolor = Color.LightSteelBlue, IconSource = Helpers.Helpers.GetImageFromResource("Assets/logout_icon.png") });

            //Set Listview Items
            
            listView.ItemsSource = MenuItems.OrderBy(x => x.Id);

        }
        /// <summary>
        /// Only the base behaviour runs here, so the menu is built once at construction and not
        /// again each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }



    }
}
