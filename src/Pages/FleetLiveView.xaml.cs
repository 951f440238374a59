/*
 * Shows one vehicle's live position on a Google map by polling the tracking service on a timer and
 * moving a single pin. The constructor runs InitiateMap, which centres the camera on the user's
 * unit, makes the first LoadMap call and starts a Device timer that calls LoadMap again every
 * map_refresh seconds while IsKeepRun stays true. The first successful load calls GetStops to add
 * the stop pins and circles and the unit pin, and then appends the vehicle pin, so every later
 * lookup expects the vehicle pin at index stops.Count + 1. Later loads go through ShowMap, which
 * moves and rotates that pin. IsAutoMoveCamera is a follow mode shared by the gesture handler, pin
 * clicks and the recentre button, which all toggle busCenterBTN with it, and OnDisappearing stops
 * the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using belvaLio.Common;
using belvaLio.Helpers;
using belvaLio.Models;
using belvaLio.Services;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Exception = System.Exception;
using ValueChangedEventArgs = SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs;

namespace belvaLio.Pages
{
    public partial class FleetLiveView : ContentPage
    {
        /// <summary>
        /// Becomes true once the vehicle pin has been added, and switches LoadMap from building the
        /// pins to updating the existing vehicle pin through ShowMap.
        /// </summary>
        private bool IsPinIntialized;

        /// <summary>
        /// Latest vehicle position, parsed from the tracking response and used for camera moves and
        /// the pin position.
        /// </summary>
        private double Latitude { get; set; }
        private double Longitude { get; set; }
        /// <summary>
        /// Previous vehicle position, kept so ShowMap can work out the heading from the last point
        /// to the new one.
        /// </summary>
        private double LastLatitude { get; set; }
        private double LastLongitude { get; set; }

        /// <summary>
        /// Follow mode: while true, updates animate the camera onto the vehicle. A map gesture
        /// turns it off, and tapping the vehicle pin or the recentre button turns it back on.
        /// </summary>
        public bool IsAutoMoveCamera = true;

        public BusList Selectedbus { get; set; }
        public BusTrackModel FleetViewData { get; set; }
        public static BusTrackModel FleetViewResponses { get; set; }

        public static BusTrackModel OldfleetViewResponses { get; set; }

        /// <summary>
        /// Passed to StartTimer by InitiateMap as the run flag.
        /// </summary>
        public bool IsRegonSet = true;

        public int Index { get; set; }

        /// <summary>
        /// Read by the timer callback as its return value, so setting it to false stops the timer
        /// at its next tick.
        /// </summary>
        public bool IsKeepRun = true;

        public static BusTrackModel oldfResponses = null;

        /// <summary>
        /// True while a load that has not yet placed the pins is in progress. The timer checks it
        /// to avoid starting a second first load.
        /// </summary>
        public bool IsFirst = true;

        /// <summary>
        /// Stops received from the service. Its count also gives the vehicle pin's index, because
        /// the stop pins are added to the map ahead of it.
        /// </summary>
        public ObservableCollection<StopList> stops = new ObservableCollection<StopList>();

        /// <summary>
        /// The selected vehicle must be set before InitiateMap, since LoadMap reads its bus_id,
        /// numbers and type.
        /// </summary>
        public FleetLiveView(BusList bus)
        {
            InitializeComponent();
            Selectedbus = bus;
            InitiateMap();
        }

        public void InitiateMap()
        {
            // The map stays hidden with the loader showing until a platform-specific reveal, which
            // happens in SetSchoolLocation on iOS and in the first LoadMap on Android.
            IsLoader(true);
            MyMap.Opacity = 0.0;
            MyMap.IsVisible = false;
            MyMap.Pins.Clear();
            MyMap.Polylines.Clear();
            IsFirst = true;
            // Set the view on the unit location
            SetSchoolLocation();
            // Start map View
            LoadMap();
            // The first LoadMap has already been started above, so the first timer tick comes one
            // refresh interval later.
            StartTimer(IsRegonSet);
        }


        /// <summary>
        /// Returns true when this call switched follow mode off and showed the recentre button, and
        /// false if follow mode was already off.
        /// </summary>
        public bool AutoMoveCamera()
        {
            if (IsAutoMoveCamera)
            {
                IsAutoMoveCamera = false;
                busCenterBTN.IsVisible = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Coordinates are parsed with the invariant culture, so the unit's lat and lang must use
        /// '.' as the decimal separator on any device locale. A malformed value throws here.
        /// </summary>
        private void SetSchoolLocation()
        {
            // Sets the camera the map starts at, at zoom 16, before it is shown.
            MyMap.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(
                new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture), double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture)), 16.0);
            // On iOS the camera is also moved explicitly and the map is revealed here; Android is
            // revealed in LoadMap.
            if (Device.RuntimePlatform.Equals(Device.iOS))
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await MyMap.MoveCamera(
                        CameraUpdateFactory.NewPositionZoom(
                            new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture),
                                double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture)), 16.0
                        )
                    );
                    MyMap.IsVisible = true;
                    MyMap.Opacity = 1.0;
                    await MyMap.FadeTo(1, 100);
                });
        }

        /// <summary>
        /// Calling this with false only clears the flags. A timer that is already running ends at
        /// its next tick because the callback returns IsKeepRun.
        /// </summary>
        public  void StartTimer(bool run)
        {
            IsRegonSet = run;
            IsKeepRun = run;
            if (IsKeepRun)
                //Start time to retrive the location based on service call interval
                Device.StartTimer(
                    TimeSpan.FromSeconds(int.Parse(App.UserDetails.unit.map_refresh))
                    , () =>
                    {
                        // Until a load has placed the pins, a tick only retries once the last
                        // attempt has ended; the first LoadMap comes from InitiateMap.
                        if (IsPinIntialized || !IsFirst)
                            LoadMap();
                        //break timer based on flag
                        return IsKeepRun;
                    });
        }

        /// <summary>
        /// show or hide the loader
        /// </summary>
        private void IsLoader(bool val)
        {
            LoaderBackground.IsVisible = val;
            Loader.IsVisible = val;
        }

        // Loads the bus location and places or moves the bus pin on the map
        private async void LoadMap()
        {
            // Until the pins are placed, each attempt counts as the first one.
            if (!IsPinIntialized)
                IsFirst = true;
            var networkConnection = CrossConnectivity.Current.IsConnected;
            // When the device reports no connection, the remote host is probed on port 443 with a
            // 5000 ms timeout before giving up; with no network the load is skipped and the loader
            // hidden.
            if (!networkConnection)
                networkConnection =
                    await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
            // The loader is hidden on both branches, in the finally block or in the else branch,
            // so it never stays up after an attempt.
            if (networkConnection)
                try
                {
                    // IsFirst is cleared in the finally block, so this Android reveal runs only
                    // until a load has placed the pins.
                    if (IsFirst && Device.RuntimePlatform.Equals(Device.Android))
                    {
                        // Centres on the unit with a 40 m radius and fades the map in, because the
                        // iOS reveal in SetSchoolLocation does not run on Android.
                        MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                            new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture),
                                double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture)), Distance.FromMeters(40)), true); // Only for Android
                        MyMap.IsVisible = true;
                        await MyMap.FadeTo(1, 100);
                    }

                    var valData = await Services.Services.BusTrackingServices(Selectedbus.bus_id);
                    // The status check ignores case, so "Success" and "SUCCESS" both pass.
                    if (valData.Status.ToLower().Equals("success"))
                    {
                        if (valData.bus_location != null)
                        {
                            if (!IsPinIntialized)
                            {
                                Latitude = double.Parse(valData.bus_location.lat, CultureInfo.InvariantCulture);
                                LastLatitude = Latitude;
                                Longitude = double.Parse(valData.bus_location.lang, CultureInfo.InvariantCulture);
                                LastLongitude = Longitude;
                                // This pin is always replaced by one of the two branches below,
                                // which differ in icon and label prefix.
                                var pin = new Pin
                                {
                                    Anchor = new Point(0.5, 0.5),
                                    Label = "Venue # " + Selectedbus.bus_number + " (" + Selectedbus.vehicle_number +
                                            ")",
                                    Address = "Description : " + Selectedbus.description,
                                    Flat = true,
                                    TranslateAnimation = 0f,
                                    RotateAnimation = 0f,
                                    //Used to remove the animation in pin to pin transition
                                    Position = new Position(Latitude, Longitude)
                                };

                                // A bus_type of exactly "v" gets the van icon and a "Van: " label;
                                // any other value gets the bus icon and a "Venue: " label. ShowMap
                                // later rewrites the label as "Venue # ...".
                                if (Selectedbus.bus_type.Equals("v")) //van
                                    pin = new Pin
                                    {
                                        Anchor = new Point(0.5, 0.5),
                                        Label = "Van: " + Selectedbus.bus_number + " (" + Selectedbus.vehicle_number +
                                                ")",
                                        Address = "Description: " + Selectedbus.description,
                                        Flat = true,
                                        Icon =
                                            BitmapDescriptorFactory.FromStream(
                                                Helpers.Helpers.GetFileFromResource("Images/Assets/track-van-mini.png")),
                                        TranslateAnimation = 0f,
                                        RotateAnimation = 0f,
                                        //Used to remove the animation in pin to pin transition
                                        Position = new Position(Latitude, Longitude)
                                    };
                                else //bus
                                    pin = new Pin
                                    {
                                        Anchor = new Point(0.5, 0.5),
                                        Label = "Venue: " + Selectedbus.bus_number + " (" + Selectedbus.vehicle_number +
                                                ")",
                                        Address = "Description: " + Selectedbus.description,
                                        Flat = true,
                                        Icon =
                                            BitmapDescriptorFactory.FromStream(
                                                Helpers.Helpers.GetFileFromResource("Images/Assets/track-bus-mini.png")),
                                        TranslateAnimation = 0f,
                                        RotateAnimation = 0f,
                                        //Used to remove the animation in pin to pin transition
                                        Position = new Position(Latitude, Longitude)
                                    };

                                // The stop pins and the unit pin must be added before the vehicle
                                // pin so that it lands at index stops.Count + 1. For example, with
                                // 3 stops the stops take 0 to 2, the unit takes 3 and the vehicle
                                // takes 4.
                                await GetStops();
                                MyMap.Pins.Add(pin);
                                // Selecting the vehicle pin shows its label as soon as it appears.
                                MyMap.SelectedPin = MyMap.Pins[stops.Count + 1];
                                // Set only after the pin is in the collection, because the timer,
                                // ShowMap and the click handlers index into Pins once this is
                                // true.
                                IsPinIntialized = true;
                                //make the map center to bus
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    try
                                    {
                                        // Centres the camera on the vehicle over one second. A
                                        // failure is only reported to App Center and does not
                                        // affect the load.
                                        await MyMap.AnimateCamera(
                                            CameraUpdateFactory.NewPosition(new Position(Latitude, Longitude)),
                                            TimeSpan.FromSeconds(1));
                                    }
                                    catch (Exception ex)
                                    {
                                        Crashes.TrackError(ex,
                                            Helpers.Helpers.GetCrashInfoDictionary("LoadMap()",
                                                "Animate to position Exception.", ex.Message, nameof(FleetLiveView)));
                                    }
                                });
                            }
                            else
                            {
                                ShowMap(valData.bus_location);
                            }
                        }
                        else
                        {
                            // Stopping the timer before the alert means no further ticks call the
                            // service while the dialog is open and the page is popped.
                            IsKeepRun = false;
                            await DisplayAlert("Alert!", valData.Message, "OK!");
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        IsKeepRun = false;
                        await DisplayAlert("Alert!", valData.Message, "OK!");
                        await Navigation.PopAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any parse, service or map error is reported to App Center, and polling
                    // continues on the next tick.
                    Crashes.TrackError(ex,
                        Helpers.Helpers.GetCrashInfoDictionary("LoadMap()", "Fleet View  Service Exception.",
                            ex.Message, nameof(FleetLiveView)));
                    // The finally block runs after this and hides the loader again.
                    IsLoader(true);
                }
                finally
                {
                    // Cleared even after a failure, so the timer's guard lets the next tick retry
                    // the first load.
                    IsFirst = false;
                    IsLoader(false);
                }
            else
            {
                IsFirst = false;
                IsLoader(false);
            }
        }
        /// <summary>
        /// Adds one pin and one circle per stop, then the unit pin and circle. It runs only from
        /// the first successful LoadMap, which adds the vehicle pin right after it.
        /// </summary>
        private async Task GetStops()
        {
            var networkConnection = CrossConnectivity.Current.IsConnected;
            if (!networkConnection)
                networkConnection =
                    await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
            if (networkConnection)
            {
                IsLoader(true);
                try
                {
                    var stopData  = await Services.Services.BusStopsServices(Selectedbus.bus_id);
                    // A failed status or a null stop_list adds no stops, which leaves stops.Count
                    // at 0.
                    if (stopData.Status.ToLower().Equals("success") && stopData.stop_list != null)
                    {
                        for (int i = 0; i < stopData.stop_list.Count(); i++)
                        {
                            // Stop names are built from the stop number. The radius stored here is
                            // the string "50", while the circle drawn on the map below uses 30.
                            stops.Add(
                                new StopList
                                {
                                    stop_id = stopData.stop_list[i].stop_id,
                                    stop_name = "Stop " + stopData.stop_list[i].stop_number,
                                    stop_number = stopData.stop_list[i].stop_number,
                                    radius = "50",
                                    lat = stopData.stop_list[i].lat,
                                    lang = stopData.stop_list[i].lang
                                });
                            var apiPin = new Pin()
                            {
                                Anchor = new Point(0.5, 0.5),
                                Label = "Stop " + stopData.stop_list[i].stop_number,
                                Address = "",
                                Flat = true,
                                Icon =
                                    BitmapDescriptorFactory.FromStream(
                                        Helpers.Helpers.GetFileFromResource("Images/Assets/stop.png")),
                                TranslateAnimation = 0f,
                                RotateAnimation = 0f,
                                Position = new Position(double.Parse(stopData.stop_list[i].lat, CultureInfo.InvariantCulture),
                                    double.Parse(stopData.stop_list[i].lang, CultureInfo.InvariantCulture))
                            };
                            // Each stop is marked by a 30 m circle. The colours are ARGB hex
                            // strings with an 0x88 alpha, which makes the stroke and fill
                            // semi-transparent.
                            var apiCircle = new Circle()
                            {
                                Center = new Position(double.Parse(stopData.stop_list[i].lat, CultureInfo.InvariantCulture),
                                    double.Parse(stopData.stop_list[i].lang, CultureInfo.InvariantCulture)),
                                Radius = new Distance(30)
                            };
                            apiCircle.StrokeColor = Color.FromHex("#88FF0000");
                            apiCircle.StrokeWidth = 2;
                            apiCircle.FillColor = Color.FromHex("#88FFC0CB");
                            MyMap.Pins.Add(apiPin);
                            MyMap.Circles.Add(apiCircle);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        Helpers.Helpers.GetCrashInfoDictionary("LoadMap()", "Fleet View  Service Exception.",
                            ex.Message, nameof(FleetLiveView)));
                    IsLoader(false);
                }
                finally
                {
                    // Cleared here as well as in LoadMap, which also runs its own finally after
                    // this method returns.
                    IsFirst = false;
                    IsLoader(false);
                }

                // The unit pin goes after all the stop pins and just before the vehicle pin. Any
                // error while building it is swallowed without a report.
                try
                {
                    var unitPin = new Pin
                    {
                        Anchor = new Point(0.5, 0.5),
                        Label = App.UserDetails.unit.unit_name,
                        Address = "",
                        Flat = true,
                        Icon =
                            BitmapDescriptorFactory.FromStream(
                                Helpers.Helpers.GetFileFromResource("Images/Assets/factory.png")),
                        TranslateAnimation = 0f,
                        RotateAnimation = 0f,
                        Position = new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture),
                            double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture))
                    };
                    // The unit is marked by a 50 m circle, in green where the stops are red.
                    var unitCircle = new Circle
                    {
                        Center = new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture),
                            double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture)),
                        Radius = new Distance(50)
                    };
                    unitCircle.StrokeColor = Color.FromHex("#881EFF00");
                    unitCircle.StrokeWidth = 2;
                    unitCircle.FillColor = Color.FromHex("#88C4FFC0");
                    MyMap.Pins.Add(unitPin);
                    MyMap.Circles.Add(unitCircle);
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Recentres on the stored vehicle position with a 40 m radius, but only when asked to,
        /// when the map has pins and while follow mode is on.
        /// </summary>
        public void SetRegion(bool recentre)
        {
            try
            {
                if (recentre && MyMap.Pins.Count > 0 && IsAutoMoveCamera)
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Latitude, Longitude), Distance.FromMeters(40)),
                        true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex,
                    Helpers.Helpers.GetCrashInfoDictionary("setRegion()", "set region Exception.", ex.Message,
                        nameof(FleetLiveView)));
            }
        }

        /// <summary>
        /// Called on every load after the first. It moves the existing vehicle pin to the new
        /// location, turns it toward its direction of travel and sets the platform animations.
        /// </summary>
        private void ShowMap(BusLocation fleetview)
        {
            // This runs before Latitude and Longitude are updated, so it centres on the previous
            // position, and the camera animation below then carries the view to the new one.
            SetRegion(true);
            Latitude = double.Parse(fleetview.lat, CultureInfo.InvariantCulture);
            Longitude = double.Parse(fleetview.lang, CultureInfo.InvariantCulture);

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (IsAutoMoveCamera)
                {
                    try
                    {
                        // Follows the vehicle over three seconds. If the animation throws, follow
                        // mode is switched off and the recentre button is shown, so later updates
                        // stop moving the camera.
                        await MyMap.AnimateCamera(CameraUpdateFactory.NewPosition(new Position(Latitude, Longitude)),
                            TimeSpan.FromSeconds(3));
                    }
                    catch (Exception ex)
                    {
                        IsAutoMoveCamera = false;
                        busCenterBTN.IsVisible = true;
                        Crashes.TrackError(ex,
                            Helpers.Helpers.GetCrashInfoDictionary("ShowMap()",
                                "Animate position Exception.", ex.Message, nameof(FleetLiveView)));
                    }
                }
            });

            // The heading runs from the previous point to the new one, so it depends on
            // LastLatitude and LastLongitude not yet being updated.
            var bearing = (float)Helpers.Helpers.GetHeadingBetweenTwoGeoPoints(LastLatitude, LastLongitude, Latitude, Longitude);

             // The rotation changes only when the bearing differs from the current one and is
             // non-zero, so a zero bearing leaves the previous rotation in place.
             if (Math.Abs(MyMap.Pins[stops.Count + 1].Rotation - bearing) > float.Epsilon && Math.Abs(bearing) > float.Epsilon)
                MyMap.Pins[stops.Count + 1].Rotation = bearing;

            // The icon is set again on every update, following the same "v" check used when the
            // pin was created.
            if (Selectedbus.bus_type.Equals("v")) //van
                MyMap.Pins[stops.Count + 1].Icon =
                    BitmapDescriptorFactory.FromStream(
                        Helpers.Helpers.GetFileFromResource("Images/Assets/track-van-mini.png"));
            else //bus
                MyMap.Pins[stops.Count + 1].Icon =
                    BitmapDescriptorFactory.FromStream(
                        Helpers.Helpers.GetFileFromResource("Images/Assets/track-bus-mini.png"));
            MyMap.Pins[stops.Count + 1].Position = new Position(Latitude, Longitude);
            MyMap.Pins[stops.Count + 1].Label = "Venue # " + Selectedbus.bus_number + " (" + Selectedbus.vehicle_number +
                                                ")";
            MyMap.Pins[stops.Count + 1].Address = "Description : " + Selectedbus.description;
            // The pin moves to its new position over 3 seconds, matching the camera animation
            // above.
            MyMap.Pins[stops.Count + 1].TranslateAnimation = 3f; //Animation to Pin on iOS

            // Rotation is animated only on iOS; on Android it snaps straight to the new bearing.
            if (Device.RuntimePlatform == Device.Android)
                MyMap.Pins[stops.Count + 1].RotateAnimation = 0f; // used to remove the animation in pin to pin transition
            else
                MyMap.Pins[stops.Count + 1].RotateAnimation = 3f; // Set animation on iOS

            // Stored last, so the next update computes its bearing from this position.
            LastLatitude = Latitude;
            LastLongitude = Longitude;
        }

        /// <summary>
        /// Used to show the Resume button and block Auto Moving of Camera 
        /// </summary>
        private void Handle_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            // Only moves made by the user turn off follow mode. Camera moves made by code do not
            // report a gesture, so they leave it on.
            if (e.IsGesture)
            {
                IsAutoMoveCamera = false;
                busCenterBTN.IsVisible = true;
            }
        }

        /// <summary>
        /// Used to switch the Map style between normal and satellite views
        /// </summary>
        private void Handle_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Segment 0 is street, 1 is terrain, 2 is satellite and 3 is hybrid. The imagery views
            // use the main theme tint, and any other value falls back to street.
            switch (e.NewValue)
            {
                case 0:
                    MyMap.MapType = MapType.Street;
                    MapViewSwitch.TintColor = Palette.AltTheme;
                    break;
                case 1:
                    MyMap.MapType = MapType.Terrain;
                    MapViewSwitch.TintColor = Palette.AltTheme;
                    break;
                case 2:
                    MyMap.MapType = MapType.Satellite;
                    MapViewSwitch.TintColor = Palette.MainTheme;
                    break;
                case 3:
                    MyMap.MapType = MapType.Hybrid;
                    MapViewSwitch.TintColor = Palette.MainTheme;
                    break;
                default:
                    MyMap.MapType = MapType.Street;
                    MapViewSwitch.TintColor = Palette.AltTheme;
                    break;
            }
        }

        /// <summary>
        /// Used to relocate to bus 
        /// </summary>
        private void MyMap_PinClicked(object sender, PinClickedEventArgs e)
        {
            var pin = e.Pin;
            // Only the vehicle pin turns follow mode back on. Any other tapped pin, such as a stop
            // or the unit, just gets the camera moved to it.
            if (pin.Equals(MyMap.Pins[stops.Count + 1]))
            {
                IsAutoMoveCamera = true;
                busCenterBTN.IsVisible = false;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Moves to the tapped pin at zoom 16, whichever pin it was.
                    await MyMap.MoveCamera(CameraUpdateFactory.NewPositionZoom(pin.Position, 16.0)); 
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        Helpers.Helpers.GetCrashInfoDictionary("MyMap_PinClicked()",
                            "Move Camera Exception.", ex.Message, nameof(FleetLiveView)));
                }
            });
        }

        //Stop timer when page disappears
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears IsKeepRun so the running timer ends at its next tick and no more service
            // calls are made after leaving the page.
            StartTimer(false);
        }

        /// <summary>
        ///     Used to re-locate to the Pin
        /// </summary>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Jumps to the last known vehicle position at zoom 16. This is a move made by
                    // code, so it does not turn follow mode off.
                    await MyMap.MoveCamera(CameraUpdateFactory.NewPositionZoom(
                        new Position(Latitude, Longitude), 16.0
                    )); 
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        Helpers.Helpers.GetCrashInfoDictionary("ImageButton_Clicked()",
                            "Move Camera Exception.", ex.Message, nameof(FleetLiveView)));
                }
            });

            // Selecting the bus pin shows its label after recentring, once the pin is placed.
            if (IsPinIntialized)
                MyMap.SelectedPin = MyMap.Pins[stops.Count + 1];
            // Follow mode comes back on, so the next update animates the camera onto the vehicle
            // again.
            IsAutoMoveCamera = true;
            busCenterBTN.IsVisible = false;
        }
    }
}
