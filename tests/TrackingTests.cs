/*
 * Tests the live bus map and the attendance track map on the Harness, reusing BusListTests helpers
 * to open the bus list and tap a bus. OpenLive is the shared path: it waits for the ten buses,
 * optionally marks the chosen one offline, taps it and returns the FleetLiveView that becomes the
 * detail page. The tests read pins, circles, polylines and camera state of the Map named MyMap,
 * and simulate gestures, segment changes and pin clicks. Loads are made to fail by changing
 * ServiceConstants.mainURL or the Network switch. Popping the detail page is expected to end the
 * view's update loop.
 */
using System;
using System.Globalization;
using System.Linq;
using belvaLio.Common;
using belvaLio.Pages;
using belvaLio.Pages.DataPages;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using static belvaLio.Tests.BusListTests;
using static belvaLio.Tests.Harness;

namespace belvaLio.Tests
{
    public class TrackingTests
    {
        static FleetLiveView OpenLive(App app, string busId, bool wentOffline = false)
        {
            var list = List(Open(app));
            WaitFor(() => Shown(list).Count == 10);
            // Setting login_status to "1" on the shown bus before the tap is what makes the track
            // request report the bus offline in the offline test below.
            if (wentOffline)
                On(() => Shown(list).First(b => b.bus_id == busId).login_status = "1");
            Tap(ViewOf(list, busId));
            WaitFor(() => Detail(app) is FleetLiveView);
            return (FleetLiveView)Detail(app);
        }

        [Fact]
        public void The_live_view_shows_stops_the_unit_and_the_bus_and_moves_the_bus_on_a_comma_decimal_phone()
        {
            var app = Start("+60123456789");
            var culture = On(() => CultureInfo.CurrentCulture);
            // German culture uses a comma as decimal separator, so coordinate handling that
            // depended on culture would misplace the pins. The finally block restores the previous
            // culture so later tests are unaffected.
            On(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            try
            {
                Moves_the_bus(app);
            }
            finally
            {
                On(() => CultureInfo.CurrentCulture = culture);
            }
        }

        static void Moves_the_bus(App app)
        {
            var live = OpenLive(app, "1");
            var map = On(() => live.FindByName<Map>("MyMap"));
            // Six pins are expected: the four stops, the company pin at index 4 and the bus at
            // index 5, which the view selects.
            WaitFor(() => map.Pins.Count == 6);
            var bus = On(() => map.Pins[5]);
            On(() =>
            {
                Assert.Equal(new[] { "Stop 1", "Stop 2", "Stop 3", "Stop 4", "Britera Shuttle KL", "Venue: B-01 (WKL 1001)" }, map.Pins.Select(p => p.Label));
                Assert.Equal(5, map.Circles.Count);
                Assert.Equal(new Position(3.1390, 101.6869), map.Pins[4].Position);
                Assert.Same(bus, map.SelectedPin);
            });
            var from = On(() => bus.Position);
            var to = from;
            var rotation = 0f;
            // Position and rotation are read together on each poll until the bus moves, so the
            // rotation belongs to the first moved position. Between those stops both coordinates
            // grow by 0.0066, a north-east heading. Longitude degrees are slightly shorter at
            // about 3 degrees north, so the angle comes out just under 45.
            WaitFor(() =>
            {
                (to, rotation) = (bus.Position, bus.Rotation);
                return to != from;
            });
            // In its first 20 s the stand-in moves bus 1 from stop 2 (3.1452, 101.6921) to stop 3 (3.1518, 101.6987).
            Assert.InRange(rotation, 44.9f, 45.0f);

            On(() => Detail(app).Navigation.PopAsync());
            WaitFor(() => Detail(app) is BusListInfo);
            // After the pop, IsKeepRun is false, so the view's repeated updates end with the page.
            Assert.False(live.IsKeepRun);
        }

        [Fact]
        public void The_map_type_switch_sets_the_map_type_and_its_tint()
        {
            var app = Start("+60123456789");
            var live = OpenLive(app, "2");
            var map = On(() => live.FindByName<Map>("MyMap"));
            var types = On(() => live.FindByName<SegmentedControl.FormsPlugin.Abstractions.SegmentedControl>("MapViewSwitch"));
            var expected = new[] { (MapType.Terrain, Palette.AltTheme), (MapType.Satellite, Palette.MainTheme), (MapType.Hybrid, Palette.MainTheme), (MapType.Street, Palette.AltTheme) };
            // Segments are set in the order 1, 2, 3 and then 0, so switching back to the first
            // segment is also checked. Terrain and Street use the alternate tint; Satellite and
            // Hybrid use the main one.
            foreach (var (index, (type, tint)) in new[] { 1, 2, 3, 0 }.Zip(expected))
            {
                On(() => types.SelectedSegment = index);
                Assert.Equal(type, On(() => map.MapType));
                Assert.Equal(tint, On(() => types.TintColor));
            }
        }

        [Fact]
        public void A_gesture_stops_following_and_the_button_or_the_bus_pin_follows_again()
        {
            var app = Start("+60123456789");
            var live = OpenLive(app, "3");
            var map = On(() => live.FindByName<Map>("MyMap"));
            var recentre = On(() => live.FindByName<ImageButton>("busCenterBTN"));
            WaitFor(() => map.Pins.Count == 6);
            // Passing true marks the camera move as a user gesture, which turns off following and
            // shows the recentre button.
            On(() => map.SendCameraMoveStarted(true));
            Assert.False(live.IsAutoMoveCamera);
            Assert.True(On(() => recentre.IsVisible));

            On(() => ((IButtonController)recentre).SendClicked());
            Assert.True(live.IsAutoMoveCamera);
            Assert.False(On(() => recentre.IsVisible));
            // After the recentre click, the camera target must reach the bus pin.
            WaitFor(() => map.CameraPosition.Target == map.Pins[5].Position);

            On(() => map.SendCameraMoveStarted(true));
            // A click on the bus pin resumes following in the same way as the button.
            On(() => map.SendPinClicked(map.Pins[5]));
            Assert.True(live.IsAutoMoveCamera);
            Assert.False(On(() => recentre.IsVisible));

            // A live view opened after the user panned another one follows its bus.
            On(() => map.SendCameraMoveStarted(true));
            On(() => Detail(app).Navigation.PopAsync());
            var again = OpenLive(app, "1");
            map = On(() => again.FindByName<Map>("MyMap"));
            WaitFor(() => map.Pins.Count == 6);
            var first = On(() => map.Pins[5].Position);
            // The new view passes only when its bus has moved and the camera target sits on the
            // new position, so following is on despite the gesture in the earlier view.
            WaitFor(() => map.Pins[5].Position != first && map.CameraPosition.Target == map.Pins[5].Position);
        }

        [Fact]
        public void A_first_load_that_fails_is_tried_again_and_the_recentre_button_waits_for_the_bus()
        {
            var app = Start("+60123456789");
            WaitFor(() => Shown(List(Open(app))).Count == 10);
            // Port 1 on the loopback address refuses the connection, so the first track load
            // fails. The loader then hides, and recentre is pressed while no bus pin exists yet.
            On(() => ServiceConstants.mainURL = "http://127.0.0.1:1/index.php?admin");
            var live = OpenLive(app, "1");
            var map = On(() => live.FindByName<Map>("MyMap"));
            WaitFor(() => !live.FindByName<ActivityIndicator>("Loader").IsVisible);
            On(() => map.SendCameraMoveStarted(true));
            On(() => ((IButtonController)live.FindByName<ImageButton>("busCenterBTN")).SendClicked());
            Assert.True(live.IsAutoMoveCamera);
            // Restoring mainURL from the harness Url lets the retried load succeed, and the six
            // pins appear.
            On(() => ServiceConstants.mainURL = Url + "index.php?admin");
            WaitFor(() => map.Pins.Count == 6);

            On(() => Detail(app).Navigation.PopAsync());
            // This time bus 2 is opened with the network off, by clicking the button inside its
            // list row directly. Once the network returns, five pins are expected.
            On(() => Network(false));
            On(() => Find<ImageButton>(ViewOf(List(Open(app)), "2")).SendClicked());
            WaitFor(() => Detail(app) is FleetLiveView);
            map = On(() => Detail(app).FindByName<Map>("MyMap"));
            On(() => Network(true));
            WaitFor(() => map.Pins.Count == 5);
        }

        [Fact]
        public void A_failed_track_reply_shows_its_message_and_closes_the_live_view()
        {
            var app = Start("+60123456789");
            var live = OpenLive(app, "4", wentOffline: true);
            // The offline reply shows its message and the view pops back to the list, which stops
            // its loop.
            WaitForLine("[alert] Alert!: Bus is offline.");
            WaitFor(() => Detail(app) is BusListInfo);
            Assert.False(live.IsKeepRun);
        }

        [Fact]
        public void The_attendance_track_shows_the_stops_and_the_points_of_a_date_and_offline_the_last_ones()
        {
            var app = Start("+60123456789");
            // Menu item 1 opens the attendance track. For the starting date there is no track, so
            // only the eight stop pins are present.
            MenuTests.Choose(app, 1);
            var page = Detail(app);
            var map = On(() => page.FindByName<Map>("MyMap"));
            WaitForLine("[alert] failed: No track found for this date.");
            Assert.Equal(8, On(() => map.Pins.Count));

            // Picking a date that has a track adds six point pins after the eight stops, the first
            // labelled with its time. It also adds one polyline that runs through exactly those
            // points in order.
            On(() => page.FindByName<DatePicker>("datePicker").Date = new DateTime(2026, 12, 1));
            WaitFor(() => map.Polylines.Count == 1);
            On(() =>
            {
                Assert.Equal(14, map.Pins.Count);
                Assert.Equal("07:30", map.Pins[8].Label);
                Assert.Equal(map.Pins.Skip(8).Select(p => p.Position), map.Polylines[0].Positions);
            });

            // With the network off, reopening the page shows the last loaded track again: one
            // polyline and fourteen pins.
            On(() => Network(false));
            MenuTests.Choose(app, 1);
            var offline = On(() => Detail(app).FindByName<Map>("MyMap"));
            WaitFor(() => offline.Polylines.Count == 1 && offline.Pins.Count == 14);
        }
    }
}
