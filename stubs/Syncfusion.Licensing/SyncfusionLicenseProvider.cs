// Stand-in for the Syncfusion.Licensing package (not served here): the licence check, which accepts no key and prints the unlicensed warning.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Console.Out.WriteLine("[licence] Syncfusion: no valid license key is registered; this application uses an unlicensed copy of Essential Studio.");
        }
    }
}
