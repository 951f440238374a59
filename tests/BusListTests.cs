/*
 * UI tests of the bus list page, run against the test web service. Each test starts the app
 * through Harness with a stored login for a phone number, takes the bus list from the flyout's
 * detail page and waits for its first ten buses. It then drives the page with the toolbar button,
 * the search bar, star buttons, taps, network switches or restarts. Finally it checks the list's
 * items, the views built for them, or the lines the phone printed. The static helpers read the
 * list's items and item views; MenuTests also uses Is.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using belvaLio.Models;
using belvaLio.Pages;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using static belvaLio.Tests.Harness;

namespace belvaLio.Tests
{
    public class BusListTests
    {
        /// <summary>
        /// The cast holds only while the current detail page is the bus list, which is the first
        /// page a logged-in start shows.
        /// </summary>
        internal static BusListInfo Open(App app) => (BusListInfo)Detail(app);
        internal static SfListView List(Page page) => On(() => page.FindByName<SfListView>("listView"));
        /// <summary>
        /// A null ItemsSource counts as an empty list, so WaitFor conditions can poll before the
        /// page has any data.
        /// </summary>
        internal static List<BusList> Shown(SfListView list) => On(() => list.ItemsSource?.Cast<BusList>().ToList() ?? new List<BusList>());
        /// <summary>
        /// This assumes the list's Content is a StackLayout with one view per shown item; any other
        /// layout fails the cast.
        /// </summary>
        static List<View> Views(SfListView list) => On(() => ((StackLayout)list.Content).Children.ToList());
        /// <summary>
        /// Throws InvalidOperationException when no item view has that bus_id, for example when a
        /// search or the favourites view hides the bus.
        /// </summary>
        internal static View ViewOf(SfListView list, string busId) => Views(list).First(v => ((BusList)v.BindingContext).bus_id == busId);
        /// <summary>
        /// This expects each item view to be a ContentView holding a Grid, and takes the first
        /// child of type T, such as the star Button or the ImageButton.
        /// </summary>
        internal static T Find<T>(View view) where T : View => On(() => ((Grid)((ContentView)view).Content).Children.OfType<T>().First());

        // The placeholder art (and a unit's logo from the web service) carries its name in its PNG text chunk.
        internal static bool Is(ImageSource icon, string name)
        {
            // A URI source is fetched and any other source is read as a StreamImageSource; other
            // source types fail the cast. The bytes are then searched as ASCII for a PNG text
            // entry with the keyword Title and the given name, so "bus_childin" matches
            // "Title\0bus_childin".
            var bytes = new MemoryStream();
            (icon is UriImageSource uri ? uri.GetStreamAsync(CancellationToken.None) : ((StreamImageSource)icon).Stream(CancellationToken.None)).Result.CopyTo(bytes);
            return Encoding.ASCII.GetString(bytes.ToArray()).Contains("Title\0" + name);
        }

        [Fact]
        public void The_list_shows_ten_buses_with_stars_and_icons_three_more_a_load_and_the_first_ten_on_a_rebuild()
        {
            var app = Start("+60123456789");
            WaitForLine("[loading] Getting Bus Info ...");
            var list = List(Open(app));
            // Ten is the size of the first page. Item 0 is a favourite and item 1 is not, which
            // the star glyphs below show.
            WaitFor(() => Shown(list).Count == 10);
            var buses = Shown(list);
            Assert.Equal(new[] { "⭐", "☆" }, new[] { buses[0].Changebtitle, buses[1].Changebtitle });
            // The icons depend on kind and state: items 0 and 3 are buses, online and offline;
            // items 8 and 9 are vans, online and offline.
            Assert.True(Is(buses[0].PhotoIcon, "bus_childin"));
            Assert.True(Is(buses[3].PhotoIcon, "bus_offline"));
            Assert.True(Is(buses[8].PhotoIcon, "van_childin"));
            Assert.True(Is(buses[9].PhotoIcon, "van_offline"));
            Assert.Equal("⭐", On(() => Find<Button>(ViewOf(list, "1")).Text));
            WaitForLine("[permission] Location granted");

            // Loading more adds the remaining three buses for 13 in all. After that, CanExecute is
            // false because nothing is left to load.
            On(() => list.LoadMoreCommand.Execute(null));
            WaitFor(() => Shown(list).Count == 13 && !list.IsBusy);
            Assert.False(On(() => list.LoadMoreCommand.CanExecute(null)));

            // Losing the network rebuilds the list from its first ten items, ordered as eight
            // buses and then two vans, instead of keeping the 13 loaded.
            On(() => Network(false));
            WaitFor(() => Shown(list).Count != 13);
            Assert.Equal(new[] { "B-01", "B-02", "B-03", "B-04", "B-05", "B-06", "B-07", "B-08", "V-01", "V-02" }, Shown(list).Select(b => b.bus_number));
        }

        [Fact]
        public void A_unit_without_buses_shows_empty_list_and_a_failed_reply_its_message()
        {
            var app = Start("+6591234567");
            var page = Open(app);
            // This phone's unit has no buses, so the page shows its emptyList label instead of
            // items.
            WaitFor(() => page.FindByName<Label>("emptyList").IsVisible);

            app = Start("+60123456789");
            // The service does not know unit 9. A fresh page is swapped in so it fetches again,
            // and the failed reply's message is shown in an alert.
            On(() => App.UserDetails.unit.unit_id = "9");
            On(() => ((FlyoutPage)app.MainPage).Detail = new NavigationPage(new BusListInfo()));
            WaitForLine("[alert] failed: Unit not found.");
        }

        [Fact]
        public void The_list_refreshes_every_map_refresh_and_shows_the_last_one_offline()
        {
            var app = Start("+60123456789");
            var list = List(Open(app));
            WaitFor(() => Shown(list).Count == 10);
            // This marks bus 2 as a favourite from outside the app. The open list picks it up on a
            // later refresh without any tap.
            Post("favorites_bus", new Dictionary<string, string> { { "employee_id", "1" }, { "bus_id", "2" }, { "status", "1" } });
            WaitFor(() => Shown(list).First(b => b.bus_id == "2").fav == "1");

            On(() => Network(false));
            // The network stays off across Restart, so this list can only come from what the app
            // stored. It still shows bus 2's star.
            app = Restart();
            list = List(Open(app));
            WaitFor(() => Shown(list).Count == 10);
            Assert.Equal("⭐", Shown(list).First(b => b.bus_id == "2").Changebtitle);

            // With no stored list and no network, the loading indicator must still be hidden.
            On(() => PersistentStorage.Remove("BusList"));
            Restart();
            WaitForLine("[loading] hidden");
        }

        [Fact]
        public void Search_matches_bus_or_vehicle_number_in_all_or_favourite_buses()
        {
            var app = Start("+60123456789");
            var page = Open(app);
            var list = List(page);
            WaitFor(() => Shown(list).Count == 10);
            var search = On(() => page.FindByName<SearchBar>("SearchBar"));
            // The match ignores case. Five vans match even though only V-01 and V-02 are among the
            // ten shown, so the search is not limited to the loaded page. Loading more is turned
            // off while searching.
            On(() => search.Text = "v-0");
            Assert.Equal(new[] { "V-01", "V-02", "V-03", "V-04", "V-05" }, Shown(list).Select(b => b.bus_number));
            Assert.Equal(LoadMoreOption.None, On(() => list.LoadMoreOption));
            // Vehicle numbers match too: "wkl 100" fits the eight buses WKL 1001 to WKL 1008.
            On(() => search.Text = "wkl 100");
            Assert.Equal(8, Shown(list).Count);

            On(() => search.Text = "");
            Assert.Equal(10, Shown(list).Count);
            Assert.Equal(LoadMoreOption.AutoOnScroll, On(() => list.LoadMoreOption));

            // The toolbar button switches to favourites (buses 1 and 9). "wkl 2" then fits only
            // V-01 (WKL 2001), since B-01 is WKL 1001.
            On(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            On(() => search.Text = "wkl 2");
            Assert.Equal(new[] { "V-01" }, Shown(list).Select(b => b.bus_number));
        }

        [Fact]
        public void The_favourites_button_switches_between_favourites_and_all()
        {
            var app = Start("+60123456789");
            var page = Open(app);
            var list = List(page);
            WaitFor(() => Shown(list).Count == 10);
            var button = On(() => page.ToolbarItems[0]);
            On(() => ((IMenuItemController)button).Activate());
            // The button's text names the view it switches to next: "All Venues" while favourites
            // are shown, "Favorites" while all buses are shown.
            Assert.Equal(new[] { "1", "9" }, Shown(list).Select(b => b.bus_id));
            Assert.Equal("All Venues", button.Text);
            On(() => ((IMenuItemController)button).Activate());
            Assert.Equal(10, Shown(list).Count);
            Assert.Equal("Favorites", button.Text);
        }

        [Fact]
        public void The_star_stores_the_favourite_on_the_service_and_changes_on_screen()
        {
            var app = Start("+60123456789");
            var list = List(Open(app));
            WaitFor(() => Shown(list).Count == 10);
            On(() => Find<Button>(ViewOf(list, "3")).SendClicked());
            WaitFor(() => Find<Button>(ViewOf(list, "3")).Text == "⭐");
            // Spaces are removed and the reply is split at each '{', giving one piece per object.
            // First throws unless some object has both fav 1 and bus_id 3.
            Assert.Contains("\"bus_id\":\"3\"", Post("employee_bus_list_v1", new Dictionary<string, string> { { "unit_id", "1" }, { "employee_id", "1" } }).Replace(" ", "").Split('{').First(b => b.Contains("\"fav\":\"1\"") && b.Contains("\"bus_id\":\"3\"")));
            // Bus 1 starts as a favourite, so its star turns it off.
            On(() => Find<Button>(ViewOf(list, "1")).SendClicked());
            WaitFor(() => Find<Button>(ViewOf(list, "1")).Text == "☆");
        }

        [Fact]
        public void A_star_keeps_the_favourites_or_search_view_and_one_refresh_loop_that_a_search_pauses()
        {
            Start("+60123456789");
            // Loops.Count is called before Restart, so the timers the new app starts are the ones
            // counted.
            Loops.Count();
            var page = Open(Restart());
            var list = List(page);
            WaitFor(() => Shown(list).Count == 10);
            // The item objects for buses 1 and 9 are kept so that their fav fields can be watched
            // after each star tap.
            var (one, nine) = (Shown(list)[0], Shown(list)[8]);
            On(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            On(() => Find<Button>(ViewOf(list, "9")).SendClicked());
            WaitFor(() => nine.fav == "0");
            // After the star tap the list stays in the favourites view and drops the unstarred bus
            // instead of returning to all buses.
            Assert.Equal(new[] { one }, Shown(list));
            On(() => Find<Button>(ViewOf(list, "1")).SendClicked());
            WaitFor(() => one.fav == "0");
            Assert.Empty(Shown(list));
            // Exactly one refresh loop is still running after two star taps.
            Assert.Equal(1, Loops.Live);

            On(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            On(() => page.FindByName<SearchBar>("SearchBar").Text = "b-0");
            On(() => Find<Button>(ViewOf(list, "3")).SendClicked());
            WaitFor(() => Find<Button>(ViewOf(list, "3")).Text == "⭐");
            // While a search is active, the refresh loop stops, and the star tap leaves the eight
            // search results in place.
            WaitFor(() => Loops.Live == 0);
            Assert.Equal(new[] { "B-01", "B-02", "B-03", "B-04", "B-05", "B-06", "B-07", "B-08" }, Shown(list).Select(b => b.bus_number));
        }

        [Fact]
        public void A_tap_opens_tracking_of_an_online_bus_and_an_offline_one_says_so()
        {
            var app = Start("+60123456789");
            var list = List(Open(app));
            WaitFor(() => Shown(list).Count == 10);
            // Bus 4 and van 10 are offline: tapping the row or the van's ImageButton gives an
            // alert and no tracking.
            Tap(ViewOf(list, "4"));
            WaitForLine("[alert] Alert!: Bus is Offline. Tracking is not Available");
            On(() => Find<ImageButton>(ViewOf(list, "10")).SendClicked());
            WaitForLine("[alert] Alert!: Van is Offline. Tracking is not Available");

            Tap(ViewOf(list, "1"));
            WaitFor(() => Detail(app) is FleetLiveView);
            // For an online bus, the tracking page's title is the bus number followed by the
            // vehicle number in brackets.
            Assert.Equal("B-01 (WKL 1001)", Detail(app).Title);
            On(() => Detail(app).Navigation.PopAsync());
            On(() => Find<ImageButton>(ViewOf(list, "9")).SendClicked());
            WaitFor(() => Detail(app) is FleetLiveView);
            Assert.Equal("V-01 (WKL 2001)", Detail(app).Title);
        }
    }
}
