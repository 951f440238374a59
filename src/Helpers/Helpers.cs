using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace belvaLio.Helpers
{
    public class Helpers
    {
        /// <summary>
        /// Shakes the field sideways to show that its value was refused.
        /// </summary>
        public static async Task AnimateEntry(Entry entry)
        {
            uint timeout = 50;
            await entry.TranslateTo(-15, 0, timeout);
            await entry.TranslateTo(15, 0, timeout);
            await entry.TranslateTo(-10, 0, timeout);
            await entry.TranslateTo(10, 0, timeout);
            await entry.TranslateTo(0, 0, timeout);
        }

        /// <summary>
        /// The properties sent with Crashes.TrackError.
        /// </summary>
        public static Dictionary<string, string> GetCrashInfoDictionary(string method, string message, string details, string page)
        {
            return new Dictionary<string, string>
            {
                { "Method", method },
                { "Message", message },
                { "Details", details },
                { "Page", page }
            };
        }

        /// <summary>
        /// "Assets/distance.png" and "Assets.distance.png" both name the embedded
        /// Images/Assets/distance.png.
        /// </summary>
        public static ImageSource GetImageFromResource(string name)
        {
            return ImageSource.FromResource("belvaLio.Images." + name.Replace('/', '.'), typeof(Helpers).Assembly);
        }

        /// <summary>
        /// A path such as "Images/Assets/stop.png" below the project's root.
        /// </summary>
        public static Stream GetFileFromResource(string path)
        {
            return typeof(Helpers).Assembly.GetManifestResourceStream("belvaLio." + path.Replace('/', '.'));
        }

        /// <summary>
        /// The initial bearing from point 1 to point 2, in degrees clockwise from north (0 to 360).
        /// </summary>
        public static double GetHeadingBetweenTwoGeoPoints(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = lat1 * Math.PI / 180, phi2 = lat2 * Math.PI / 180;
            double deltaLambda = (lon2 - lon1) * Math.PI / 180;
            double y = Math.Sin(deltaLambda) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(deltaLambda);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }
    }
}
