/*
 * Holds a login result: the Response it extends plus a business unit and a passenger, each plain
 * string properties with no logic.
 */
using belvaLio.Models;

namespace belvaLio
{
    public class LoginModel : Response
    {
        public BusinessUnit unit { get; set; }
        public Passenger passenger { get; set; }
    }    
    public class BusinessUnit
    {
        public string unit_id { get; set; }
        public string unit_name { get; set; }
        public string logo { get; set; }
        /// <summary>
        /// These coordinate and refresh values are strings, so any numeric use needs parsing first.
        /// </summary>
        public string lat { get; set; }
        public string lang { get; set; }
        public string map_refresh { get; set; }
    }
    public class Passenger
    {
        public string id { get; set; }
        public string employee_id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }

    }
}
