/*
 * Shows the buses and vans of App.UserDetails.unit in a paged SfListView, refreshed on a timer,
 * with search, a favourites filter and favourite toggling. Data comes from the bus list service,
 * or from the cached JSON under "BusList" when offline. SetData normalises each item and picks its
 * icon into busLists, then LoadData and the load-more command copy it page by page into
 * loadbusLists, which the list normally shows. Both collections hold the same item objects, so a
 * favourite change made through one is seen through the other. Searching and favourite requests
 * pause the refresh timer, clearing the search resumes it, and leaving the page stops it.
 */
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Timers;
using belvaLio.Models;
using CardViewNetStandard;
using belvaLio.Helpers;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using belvaLio.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using belvaLio.Common;

namespace belvaLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusListInfo : ContentPage
    {
        /// <summary>
        /// Every item from the last SetData, already normalised. Search runs over this whole list,
        /// and ImageButton_Clicked looks items up here by bus_id.
        /// </summary>
        private List<BusList> busLists=new List<BusList>();
        /// <summary>
        /// The items loaded into the list so far, in order: the first page from LoadData plus each
        /// load-more batch.
        /// </summary>
        ObservableCollection<BusList> loadbusLists = new ObservableCollection<BusList>();

        /// <summary>
        /// Start and size of the last load-more batch. AddProducts has parameters with the same
        /// names, which hide these fields inside it.
        /// </summary>
        int index = 0;
        int count = 10;
        /// <summary>
        /// When true, the list shows only items whose fav is "1". fav_Clicked flips it.
        /// </summary>
        bool favorites = false;
        /// <summary>
        /// Forces one SetData when a fetched response equals the cached copy, so a new page still
        /// draws a list cached by an earlier visit. It is cleared only in that equal-response
        /// branch. If the first fetch finds no cache or a different one, the next identical tick
        /// renders once more and then clears it.
        /// </summary>
        bool first = true;
      
        public BusListInfo()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Opens live tracking only for an online item (login_status "1"), and only when the device
        /// is connected or the remote host answers on port 443 within 5000 ms.
        /// </summary>
        private async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var item = e.ItemData as BusList;
            if (item.login_status.Equals("1"))
            {
                bool networkStatus = CrossConnectivity.Current.IsConnected;
                if (!networkStatus)
                    networkStatus = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
                if (networkStatus)
                {
                    var vehicleMap = new FleetLiveView(item);
                    vehicleMap.Title = item.bus_number + " ("+item.vehicle_number+")";
                    await Navigation.PushAsync(vehicleMap);
                }
                else
                {
                    await DisplayAlert("Alert!", "Please connect to internet to start tracking",  "OK!");
                }

            }
            else
            {
                await DisplayAlert("Alert!", "Bus is Offline. Tracking is not Available", "OK!");

                
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
             
                // true shows the loading overlay, alerts on errors and checks the location
                // permission. Timer refreshes pass false and do none of these.
                getBusList(true);
                 
                // Removing before adding keeps a single handler however many times the page
                // reappears.
                SearchBar.TextChanged -= SearchBar_TextChanged;
                SearchBar.TextChanged += SearchBar_TextChanged;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("OnAppearBusListInfo()", "GetBusList.", ex.Message, "BusListInfo"));
                UserDialogs.Instance.HideLoading();
            }

            // startTimer does nothing while an earlier loop is still running, so coming back to
            // the page before that loop's next tick keeps the old loop instead of adding a second
            // one.
            startTimer(true);
        }



       
     

        /// <summary>
        /// CommandParameter is taken as the bus_id, and First throws if no item in busLists
        /// matches. Unlike listView_ItemTapped, this opens the map without a connectivity check,
        /// and neither PushAsync nor the alerts are awaited.
        /// </summary>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            var id = ((ImageButton)sender).CommandParameter.ToString();
            var item = busLists.First(bus => bus.bus_id == id);

            if (item.login_status.Equals("1"))
            {
                var vehicleMap = new FleetLiveView(item);
                vehicleMap.Title = item.bus_number + " (" + item.vehicle_number + ")";
                Navigation.PushAsync(vehicleMap);

            }
            else
            {

                // A bus_number containing V in either case gets the van wording, e.g. "v7" gives
                // "Van is Offline".
                if (item.bus_number.Contains("V")|| item.bus_number.Contains("v"))
                {
                    DisplayAlert("Alert!", "Van is Offline. Tracking is not Available", "OK!");
                 
                }
                else
                {
                    DisplayAlert("Alert!", "Bus is Offline. Tracking is not Available", "OK!");

                }
            }
        }
        /// <summary>
        /// IsKeepRun is what the next tick returns to Device.StartTimer. IsTimerRunning records
        /// that a loop is still scheduled, so only one loop exists at a time.
        /// </summary>
        bool IsKeepRun = true;
        bool IsTimerRunning = false;
        /// <summary>
        /// A call with true starts a Device.StartTimer loop unless one is still running; a call with
        /// false stops it at its next tick.
        /// </summary>
        public void startTimer(bool run)
        {
            IsKeepRun = run;
            if (IsKeepRun && !IsTimerRunning)
            {
                // The interval is map_refresh parsed as whole seconds, e.g. "30" gives a tick
                // every 30 s. The callback's bool result decides whether it is called again.
                Device.StartTimer(TimeSpan.FromSeconds(int.Parse(App.UserDetails.unit.map_refresh)), () =>
                {

                    if (IsKeepRun)
                    {
                        getBusList(false);
                    }

                    // A tick that sees IsKeepRun false ends the loop and drops IsTimerRunning, so
                    // a later startTimer(true) schedules a new loop.
                    IsTimerRunning = IsKeepRun;
                    return IsKeepRun;

                });
                // Set right after scheduling, so calls made before the first tick don't schedule
                // another loop.
                IsTimerRunning = true;
            }
        }
        /// <summary>
        /// Rebuilds the visible page from busLists. Each call shows at most the first 10 items, and
        /// further items are added by the SfListView load-more command.
        /// </summary>
        void LoadData(bool load)
        {
            loadbusLists.Clear();
          
            // The command is replaced on each rebuild, and CanLoadMoreItems turns it off once
            // every item is loaded.
            listView.LoadMoreOption = LoadMoreOption.AutoOnScroll;
            //Binding with LoadMoreCommand
            listView.LoadMoreCommand = new Command<object>(LoadMoreItems, CanLoadMoreItems);

            //Adding item to list for ItemSource
            if (busLists.Count > 10)
            {
                // e.g. 25 items: items 0 to 9 now, then batches of 3 as the user scrolls.
                AddProducts(0, 10);
            }
            else
            {
                // With 10 or fewer items, every item is added at once.
                count = 0;
                AddProducts(0,busLists.Count);
            }
            // Judged on all items, not on the favourites filter, so an empty favourites view
            // doesn't show it.
            emptyList.IsVisible = busLists.Count == 0;
            if(load)
              UserDialogs.Instance.HideLoading();
        }

        //Method to determine whether more items can be loaded
        private bool CanLoadMoreItems(object obj)
        {
            // Loading stays possible while fewer items are loaded than exist, e.g. 10 of 12.
            if (loadbusLists.Count >= busLists.Count)
                return false;
            else
                return true;
        }

        //Method to load more items
        async void LoadMoreItems(object obj)
        {
            // IsBusy shows the list's busy indicator during the fixed 2500 ms wait before the
            // batch is added.
            listView.IsBusy = true;
            await Task.Delay(2500);
            index = loadbusLists.Count;
            // Need to check the items count to avoid boundary case
            count = (index + 3 >= busLists.Count) ? busLists.Count - index : 3;
            AddProducts(index, count);
            listView.IsBusy = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The next tick sees IsKeepRun false before fetching, so no refresh runs while the
            // page is hidden.
            startTimer(false);
        }

        //Method to add items to surrounding ItemSource
        void AddProducts(int index, int count)
        {
            // Copies busLists[index] through busLists[index + count - 1]. The callers keep index +
            // count within busLists.Count.
            for (int i = index; i < index + count; i++)
            {
                loadbusLists.Add(busLists[i]);
            }
            // ItemsSource is reassigned inside a batch so the view redraws once. In favourites
            // mode it is a lazy Where over loadbusLists, read whenever the list enumerates it.
            listView.BatchBegin();
            if (favorites)
            {
                listView.ItemsSource = loadbusLists.Where(i => i.fav.ToLower().Equals("1"));
            }
            else
            {
                listView.ItemsSource = (loadbusLists);
            }
            listView.BatchCommit();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it doesn't pop this page.
            return true;
        }

        /// <summary>
        /// Fetches and shows the list. Only calls with load true report failures in alerts, and
        /// timer calls stay silent apart from crash reports.
        /// </summary>
        private async void getBusList(bool load)
        {
            if (load)
                UserDialogs.Instance.ShowLoading("Getting Bus Info ... ", MaskType.Black);
            try
            {
                
                // Online means IsConnected is true, or the remote host is reachable on 443 within
                // 5000 ms.
                bool networkStatus = CrossConnectivity.Current.IsConnected;
                if (!networkStatus)
                    networkStatus = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
                if (networkStatus)
                {
                    var pList = await Services.Services.BusListServices(App.UserDetails.unit.unit_id);
                    var dataobj = JsonConvert.DeserializeObject<BusListModel>(pList);
                    if (dataobj != null)
                    {
                        if (dataobj.Status.ToLower().Equals("success"))
                        {
                            // The raw JSON string is compared with the cache. An identical
                            // response leaves the shown list and its loaded pages untouched unless
                            // first is still set.
                            if (PersistentStorage.Load("BusList") != null && !string.IsNullOrEmpty(PersistentStorage.Load("BusList")))
                            {
                                if (!PersistentStorage.Load("BusList").Equals(pList))
                                {
                                    PersistentStorage.Save("BusList", pList);
                                    SetData(dataobj.list, load);
                                }
                                else if (first)
                                {
                                    first = false;
                                    SetData(dataobj.list, load);
                                }
                            }
                            else
                            {
                                // There is no cached copy yet, so the data is shown and cached.
                                PersistentStorage.Save("BusList", pList);
                                SetData(dataobj.list, load);
                            }
                            // Runs on every success, whether or not the list was rebuilt.
                            UserDialogs.Instance.HideLoading();
                           
                        }
                        else
                        {
                            if (load)
                            {
                                UserDialogs.Instance.HideLoading();
                                await DisplayAlert(dataobj.Status, dataobj.Message, "OK!");
                            }
                        }
                    }
                    else
                    {
                        if (load)
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert("Error", ServiceConstants.ErrorMessage, "OK!");
                        }


                    }
                }
                else
                {
                   
                    // When offline, the last successful response is shown instead. With no cache,
                    // the loading overlay is hidden, nothing changes and no alert appears.
                    if (PersistentStorage.Load("BusList") != null && !string.IsNullOrEmpty(PersistentStorage.Load("BusList")))
                    {
                        // The cache is only written after a success response. Unlike the online
                        // path, this rebuilds the list on every offline tick, which resets it to
                        // the first page.
                        var dataobj = JsonConvert.DeserializeObject<BusListModel>(PersistentStorage.Load("BusList"));
                        if (dataobj != null)
                        {
                            if (dataobj.Status.ToLower().Equals("success"))
                            {
                                SetData(dataobj.list, load);
                            }
                            else
                            {
                                if (load)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await DisplayAlert(dataobj.Status, dataobj.Message, "OK!");
                                }
                            }
                        }
                        else
                        {
                            if (load)
                            {
                                UserDialogs.Instance.HideLoading();
                                await DisplayAlert("Error", ServiceConstants.ErrorMessage, "OK!");
                            }
                        }
                    }
                    else if (load)
                        UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                if (load)
                    UserDialogs.Instance.HideLoading();

                // A timer call that throws leaves the shown list as it was.
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("getBusList()", "Get bus lists Exception.", ex.Message, "BusListInfo"));
            }
            if (load)
            {
                try
                {
                    // Runs after the data step whatever its outcome, and only on the initial load.
                    // If the permission isn't granted, the rationale alert appears first when the
                    // platform asks for it, then the request prompt.
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                        {

                            await DisplayAlert("Need location", "Need Permission for Your location", "OK");
                        }

                        status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("getBusList()", "get location permission Exception.", ex.Message, "BusListInfo"));
                }
            }
        }

        /// <summary>
        /// status is the new fav value: "1" adds and "0" removes. It is posted for
        /// App.UserDetails.passenger, and only a success reply changes the item's fav and star
        /// titles.
        /// </summary>
        private async void AddRemoveFav(BusList bus, string status)
        {
            UserDialogs.Instance.ShowLoading("Please Wait ... ", MaskType.Black);
            try
            {

                bool networkStatus = CrossConnectivity.Current.IsConnected;
                if (!networkStatus)
                    networkStatus = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
                if (networkStatus)
                {
                    var fav = await Services.Services.AddtoFav(bus.bus_id, App.UserDetails.passenger.id, status);
                    if (fav != null)
                    {
                        if (fav.Status.ToLower().Equals("success"))
                        {
                            // The item came from loadbusLists, so IndexOf finds it. busLists holds
                            // the same object, so search results show the new star too.
                            var item = loadbusLists.IndexOf(bus);
                            loadbusLists[item].fav = status;
                            if (status.Equals("1"))
                            {
                                loadbusLists[item].btitle = "⭐";
                                loadbusLists[item].Changebtitle = "⭐";
                            }
                            else
                            {
                                loadbusLists[item].btitle = "☆";
                                loadbusLists[item].Changebtitle = "☆";
                            }

                            // The shown view is built again as it stands: favourites only and the
                            // search text, if any, still apply.
                            SearchBar_TextChanged(SearchBar, new TextChangedEventArgs(SearchBar.Text, SearchBar.Text));

                        }
                        else
                        {
                            // A non-success reply leaves the item unchanged.
                            await DisplayAlert(fav.Status.ToUpper(), fav.Message, "OK!");
                        }
                        UserDialogs.Instance.HideLoading();

                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert("Error", ServiceConstants.ErrorMessage, "OK!");
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // Offline here shows DataErrorMessage, while an empty reply shows
                    // ErrorMessage.
                    await DisplayAlert("Error", ServiceConstants.DataErrorMessage, "OK!");
                }
               


            }
          catch(Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("AddRemoveFav()", "AddRemoveFav Exception.", ex.Message, "AddRemoveFav"));
            }
            finally
            {
                // The refresh timer stops while the favourite request runs, so a list rebuild
                // cannot replace the items being edited. It restarts however the request ends,
                // unless a search is shown, which keeps it paused.
                startTimer(String.IsNullOrWhiteSpace(SearchBar.Text));
            }
        }

        /// <summary>
        /// The item's fav is flipped: "1" sends "0", and any other value sends "1". AddRemoveFav
        /// returns to this handler at its first await, and its finally resumes refresh when the
        /// request ends.
        /// </summary>
        private void AddtoFav_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Pauses refresh before looking up the tapped item, and the catch restarts it if
                // the lookup throws, unless a search is shown.
                startTimer(false);

                var item = loadbusLists.First(bus => bus.bus_id == ((Button)sender).CommandParameter.ToString());
                if (item.fav.Equals("1"))
                    AddRemoveFav(item, "0");
                else
                    AddRemoveFav(item, "1");
            }
            catch (Exception ex)
            {
                startTimer(String.IsNullOrWhiteSpace(SearchBar.Text));
            }
        }

        private void fav_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The button text names the view the next tap switches to.
                favorites = !favorites;
                fav.Text = favorites ? "All Venues" : "Favorites";
                // Only loadbusLists is used, so items not yet loaded by scrolling are missing from
                // the favourites view, and any search text isn't applied here.
                if (favorites)
                {
                    listView.ItemsSource = loadbusLists.Where(i => i.fav.ToLower().Equals("1"));
                }else
                {
                    listView.ItemsSource = (loadbusLists);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Replaces busLists with the given items, edited in place. Empty ids, numbers and
        /// descriptions become "N/A", and empty login_status and fav become "0", so the checks
        /// below can call Equals on them. LoadData then rebuilds the first page.
        /// </summary>
        private void SetData(List<BusList> list, bool load)
        {
            busLists.Clear();
            foreach (var item in list)
            {
                if (string.IsNullOrEmpty(item.bus_id))
                    item.bus_id = "N/A";

                if (string.IsNullOrEmpty(item.bus_number))
                    item.bus_number = "N/A";

                if (string.IsNullOrEmpty(item.vehicle_number))
                    item.vehicle_number = "N/A";

                if (string.IsNullOrEmpty(item.description))
                    item.description = "N/A";

                if (string.IsNullOrEmpty(item.login_status))
                    item.login_status = "0";

                if (string.IsNullOrEmpty(item.fav))
                    item.fav = "0";

                // fav "1" gets the filled star and any other value gets the hollow one, on both
                // title properties.
                if (item.fav.Equals("1"))
                {
                    item.btitle = "⭐";
                    item.Changebtitle = "⭐";
                }               
                else
                {
                    item.btitle = "☆";
                    item.Changebtitle = "☆";
                }
                // login_status "1" (online) gets the childin icon and any other value gets the
                // offline icon. bus_type "v" picks the van artwork.
                if (item.login_status.Equals("1"))
                {
                    if (item.bus_type.Equals("v"))
                    {
                        item.PhotoIcon = Helpers.Helpers.GetImageFromResource("Assets.van_childin.png");
                    }else
                        item.PhotoIcon = Helpers.Helpers.GetImageFromResource("Assets.bus_childin.png");
                }
                else
                {
                    if (item.bus_type.Equals("v"))
                        item.PhotoIcon = Helpers.Helpers.GetImageFromResource("Assets.van_offline.png");
                    else
                        item.PhotoIcon = Helpers.Helpers.GetImageFromResource("Assets.bus_offline.png");
                }

                busLists.Add(item);
            }
            LoadData(load);
        }
        
        /// <summary>
        /// Text that is empty or only whitespace returns to the paged view of loadbusLists and
        /// resumes refresh. Any other text pauses refresh, turns off load-more and filters all of
        /// busLists, so items not yet scrolled to can match. AddRemoveFav also calls this with the
        /// current text to redraw.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                listView.LoadMoreOption = LoadMoreOption.AutoOnScroll;
                listView.BatchBegin();
                if (favorites)
                {
                    listView.ItemsSource = loadbusLists.Where(i => i.fav.ToLower().Equals("1"));
                }
                else
                {
                    listView.ItemsSource = (loadbusLists);
                }
                listView.BatchCommit();


                startTimer(true);
            }
            else
            {
                startTimer(false);
                listView.LoadMoreOption = LoadMoreOption.None;
                listView.BatchBegin();
                if (favorites)
                {
                    // The match is a case-insensitive substring test on bus_number or
                    // vehicle_number, e.g. "ka" matches vehicle_number "KA-01".
                    listView.ItemsSource = busLists.Where(i => i.fav.Equals("1") && (i.bus_number.ToLower().Contains(e.NewTextValue.ToLower()) || i.vehicle_number.ToLower().Contains(e.NewTextValue.ToLower())));
                }
                else
                {
                    listView.ItemsSource = busLists.Where(i => i.bus_number.ToLower().Contains(e.NewTextValue.ToLower()) || i.vehicle_number.ToLower().Contains(e.NewTextValue.ToLower()));

                }
                listView.BatchCommit();
            }
        }
        
        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {

        }
    }
}
