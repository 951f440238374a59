// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the map's model (pins, shapes, camera) without drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street, Satellite, Hybrid, Terrain }

    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => Latitude.GetHashCode() * 397 ^ Longitude.GetHashCode();
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
    }

    public struct Distance
    {
        /// <summary>
        /// The meters are dropped, so a Distance here carries no length, unlike
        /// Xamarin.Forms.GoogleMaps, whose Distance keeps it.
        /// </summary>
        public Distance(double meters) { }
        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public class MapSpan
    {
        public MapSpan(Position center) { Center = center; }
        public Position Center { get; }
        /// <summary>
        /// The radius is ignored and only the center is kept, whereas the package's MapSpan also
        /// has a latitude and longitude extent derived from the radius.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center);
    }

    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom) { Target = target; Zoom = zoom; }
        public Position Target { get; }
        public double Zoom { get; }
    }

    public class CameraUpdate
    {
        internal CameraUpdate(Position position, double? zoom) { Position = position; Zoom = zoom; }
        public Position Position { get; }
        public double? Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(position, null);
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(position, zoom);
    }

    public class BitmapDescriptor
    {
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// The stream is not read, so the descriptor holds no image, unlike the package, which
        /// builds the icon from the stream.
        /// </summary>
        public static BitmapDescriptor FromStream(Stream stream) => new BitmapDescriptor();
    }

    public class Pin
    {
        public Point Anchor { get; set; } = new Point(0.5, 1);
        public string Label { get; set; }
        public string Address { get; set; }
        public bool Flat { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public float TranslateAnimation { get; set; }
        public float RotateAnimation { get; set; }
        public Position Position { get; set; }
        public float Rotation { get; set; }
    }

    public class Circle
    {
        public Position Center { get; set; }
        public Distance Radius { get; set; }
        public Color StrokeColor { get; set; } = Color.Default;
        public float StrokeWidth { get; set; } = 1f;
        public Color FillColor { get; set; } = Color.Default;
    }

    public class Polyline
    {
        public IList<Position> Positions { get; } = new ObservableCollection<Position>();
        public Color StrokeColor { get; set; } = Color.Default;
        public float StrokeWidth { get; set; } = 1f;
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
    }

    public class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) { IsGesture = isGesture; }
        public bool IsGesture { get; }
    }

    public class Map : View
    {
        private CameraUpdate initialCameraUpdate;
        private bool cameraMoved;

        public Map()
        {
            // A pin taken off the map can no longer be the selected one.
            Pins.CollectionChanged += (s, e) => { if (SelectedPin != null && !Pins.Contains(SelectedPin)) SelectedPin = null; };
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public ObservableCollection<Circle> Circles { get; } = new ObservableCollection<Circle>();
        public ObservableCollection<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();
        public Pin SelectedPin { get; set; }
        public MapType MapType { get; set; } = MapType.Street;
        public bool MyLocationEnabled { get; set; }
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(0, 0), 0);

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;

        // Where the camera starts; it no longer applies once the camera has been moved.
        public CameraUpdate InitialCameraUpdate
        {
            get => initialCameraUpdate;
            set
            {
                initialCameraUpdate = value;
                if (!cameraMoved && value != null)
                    CameraPosition = new CameraPosition(value.Position, value.Zoom ?? CameraPosition.Zoom);
            }
        }

        /// <summary>
        /// Only the span's center moves the camera and animate is ignored; the package's map also
        /// fits the span's extent.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true) => Move(mapSpan.Center, null);

        public Task MoveCamera(CameraUpdate cameraUpdate)
        {
            Move(cameraUpdate.Position, cameraUpdate.Zoom);
            return Task.CompletedTask;
        }

        // Nothing is drawn, so the animation ends at once at its target.
        public Task AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null) => MoveCamera(cameraUpdate);

        // As if the user dragged the map (isGesture true) or the platform moved it.
        public void SendCameraMoveStarted(bool isGesture) => CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));

        // As if the user tapped the pin: the pin becomes selected.
        public void SendPinClicked(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
            SelectedPin = pin;
        }

        private void Move(Position target, double? zoom)
        {
            cameraMoved = true;
            SendCameraMoveStarted(false);
            CameraPosition = new CameraPosition(target, zoom ?? CameraPosition.Zoom);
        }
    }
}
