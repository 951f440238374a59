using System.Collections.Generic;

namespace belvaLio.Models
{
    public class BusTrackModel : Response
    {
        public BusLocation bus_location { get; set; }
    }

    /// <summary>
    /// Coordinates are strings, as in every reply of the web service.
    /// </summary>
    public class BusLocation
    {
        public string lat { get; set; }
        public string lang { get; set; }
    }

    public class BusStopsModel : Response
    {
        public List<StopList> stop_list { get; set; }
    }

    /// <summary>
    /// The stops of the unit; the same shape as the stops of one bus.
    /// </summary>
    public class StopListModel : BusStopsModel
    {
    }

    public class StopList
    {
        public string stop_id { get; set; }
        public string stop_name { get; set; }
        public string stop_number { get; set; }
        public string radius { get; set; }
        public string lat { get; set; }
        public string lang { get; set; }
    }

    /// <summary>
    /// The passenger's track points of one day.
    /// </summary>
    public class EmployeeTrackModel : Response
    {
        public List<TrackPoint> track { get; set; }
    }

    public class TrackPoint
    {
        public string lat { get; set; }
        public string lang { get; set; }
        public string time { get; set; }
    }
}
