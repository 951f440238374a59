/*
 * Draws the unit's stops and the passenger's recorded track for one date on a Google map. It
 * reloads each time the page appears and each time the date picker changes. LoadTrack fetches both
 * replies, then clears the map and hands the lists to ShowStops and ShowTrack. A connection counts
 * as online if the device says so or if the service's host answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using belvaLio.Common;
using belvaLio.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace belvaLio.Pages.DataPages
{
    /// <summary>
    /// The unit's stops and the passenger's track points of the chosen date (today at first).
    /// Offline, the last replies fetched are shown from the "StopList" and "EmployeeTrack" caches.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttendanceTrack : ContentPage
    {
        public AttendanceTrack()
        {
            InitializeComponent();
            // App.UserDetails.unit must already be set. Its lat and lang strings are parsed with
            // the invariant culture, so they need a dot as the decimal separator. A null or badly
            // formed value throws here, and the page is not built.
            MyMap.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(
                new Position(double.Parse(App.UserDetails.unit.lat, CultureInfo.InvariantCulture), double.Parse(App.UserDetails.unit.lang, CultureInfo.InvariantCulture)), 14.0);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadTrack(datePicker.Date);
        }

        private void datePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            LoadTrack(e.NewDate);
        }

        private async void LoadTrack(DateTime date)
        {
            UserDialogs.Instance.ShowLoading("Getting Track ... ", MaskType.Black);
            try
            {
                bool networkStatus = CrossConnectivity.Current.IsConnected;
                // A false IsConnected still gets a second check before the cache is used: the host
                // is tried on port 443 with a 5000 ms timeout.
                if (!networkStatus)
                    networkStatus = await CrossConnectivity.Current.IsRemoteReachable(ServiceConstants.RemoteHost, 443, 5000);
                StopListModel stopData;
                EmployeeTrackModel trackData;
                if (networkStatus)
                {
                    stopData = await Services.Services.StopsServices(App.UserDetails.unit.unit_id);
                    // The service takes the date as yyyy-MM-dd, with a four-digit year and a
                    // two-digit month and day.
                    trackData = await Services.Services.AttendancePointsServices(App.UserDetails.passenger.id, date.ToString("yyyy-MM-dd"));
                }
                else
                {
                    // A null string from Load makes DeserializeObject throw, which ends in the
                    // catch below.
                    stopData = JsonConvert.DeserializeObject<StopListModel>(PersistentStorage.Load("StopList"));
                    trackData = JsonConvert.DeserializeObject<EmployeeTrackModel>(PersistentStorage.Load("EmployeeTrack"));
                }

                // Clearing before drawing makes each load, including one for a new date, replace
                // the old pins, circles and line instead of adding to them.
                MyMap.Pins.Clear();
                MyMap.Circles.Clear();
                MyMap.Polylines.Clear();
                // A missing or failed stop reply only skips the stops, and the track is still
                // shown. A reply without a Status throws at ToLower and is caught below.
                if (stopData != null && stopData.Status.ToLower().Equals("success") && stopData.stop_list != null)
                    ShowStops(stopData.stop_list);
                // The spinner is hidden before any alert, so it doesn't stay up while the alert
                // waits for OK.
                UserDialogs.Instance.HideLoading();

                // No reply at all gives the generic error. A reply that isn't success, or is
                // success without a track list, shows the service's own status and message.
                if (trackData == null)
                    await DisplayAlert("Error", ServiceConstants.ErrorMessage, "OK!");
                else if (trackData.Status.ToLower().Equals("success") && trackData.track != null)
                    ShowTrack(trackData.track);
                else
                    await DisplayAlert(trackData.Status, trackData.Message, "OK!");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                // Any exception only hides the spinner and is reported. The user sees no alert,
                // and the map keeps whatever it held when the exception was thrown.
                Crashes.TrackError(ex, Helpers.Helpers.GetCrashInfoDictionary("LoadTrack()", "Attendance Track Exception.", ex.Message, nameof(AttendanceTrack)));
            }
        }

        private void ShowStops(List<StopList> stopList)
        {
            foreach (var stop in stopList)
            {
                // One stop with bad coordinates throws here and leaves the stops after it undrawn.
                var position = new Position(double.Parse(stop.lat, CultureInfo.InvariantCulture), double.Parse(stop.lang, CultureInfo.InvariantCulture));
                MyMap.Pins.Add(new Pin
                {
                    Anchor = new Point(0.5, 0.5),
                    Label = "Stop " + stop.stop_number,
                    Address = stop.stop_name ?? "",
                    Flat = true,
                    Icon = BitmapDescriptorFactory.FromStream(Helpers.Helpers.GetFileFromResource("Images/Assets/stop.png")),
                    Position = position
                });
                // Every stop gets a circle of a fixed 30 m radius. The colours carry alpha 0x88,
                // so they are about half opaque.
                MyMap.Circles.Add(new Circle
                {
                    Center = position,
                    Radius = new Distance(30),
                    StrokeColor = Color.FromHex("#88FF0000"),
                    StrokeWidth = 2,
                    FillColor = Color.FromHex("#88FFC0CB")
                });
            }
        }

        private void ShowTrack(List<TrackPoint> points)
        {
            // A single line in the AltTheme colour joins the points in the order the service sent
            // them.
            var line = new Polyline { StrokeColor = Palette.AltTheme, StrokeWidth = 4 };
            foreach (var point in points)
            {
                var position = new Position(double.Parse(point.lat, CultureInfo.InvariantCulture), double.Parse(point.lang, CultureInfo.InvariantCulture));
                // Each point also gets a plain pin labelled with its time string.
                MyMap.Pins.Add(new Pin { Label = point.time, Position = position });
                line.Positions.Add(position);
            }
            // A polyline needs two points at least.
            if (line.Positions.Count > 1)
                MyMap.Polylines.Add(line);
            // The camera centres on the first point with a 500 m radius. For example, a one-point
            // track gets a pin and this move but no line. An empty list draws nothing and leaves
            // the camera where it was.
            if (points.Any())
                MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(line.Positions[0], Distance.FromMeters(500)), true);
        }
    }
}
