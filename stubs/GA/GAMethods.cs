// Stand-in for the maker's Google Analytics helper (GA.dll), which can't be had here.
// No analytics service is reached from this machine: sendAnalyticsCheck always answers false,
// so the program sends nothing; getHTTPvalue builds the form that would be posted.
using System.Collections.Generic;
using System.Net.Http;

namespace GA
{
    public static class GAMethods
    {
        public static bool sendAnalyticsCheck()
        {
            return false;
        }

        public static HttpContent getHTTPvalue(string version, string trackingID, string hitType, string dataSource, string appName, string appVersion, string screenName)
        {
            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "v", version },
                { "tid", trackingID },
                { "t", hitType },
                { "ds", dataSource },
                { "an", appName },
                { "av", appVersion },
                { "cd", screenName }
            });
        }
    }
}
