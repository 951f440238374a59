// Stand-in for the Microsoft.AppCenter packages (not served here): a reporting service that prints what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// This stub ignores appSecret, while App Center uses it to choose the app that receives
        /// reports.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("[appcenter] started: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var line = "[crash] " + exception?.Message;
            if (properties != null && properties.Count > 0)
                line += " " + string.Join("; ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine(line);
        }
    }
}
