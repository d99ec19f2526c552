// Stand-in for the licence server. The vendor's server can't be reached from this build, so every
// call is refused as not reached: no activation, renewal or demo report ever succeeds here.
using System;

namespace Sollavik.Licensing
{
    public static partial class LicenseApi
    {
        private const string NoServer = "Serwer licencji jest niedostępny.";

        public static LicenseApiResult Activate(string licenseNo, LicenseTelemetry telemetry, IProgress<string> progress)
        {
            return new LicenseApiResult { Reached = false, Ok = false, Error = NoServer };
        }

        public static LicenseApiResult Renew(string licenseNo, LicenseTelemetry telemetry, IProgress<string> progress)
        {
            return new LicenseApiResult { Reached = false, Ok = false, Error = NoServer };
        }

        public static DemoPingResult DemoPing(LicenseTelemetry telemetry, string demoExpiry, string appVersion,
                                              string publishedIso, IProgress<string> progress)
        {
            return new DemoPingResult { Reached = false };
        }
    }
}
