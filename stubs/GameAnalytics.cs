// Stand-in for the GameAnalytics analytics SDK: each call prints one line.
using System;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Console.WriteLine("[GameAnalytics] Initialize");
        }

        public static void EndSession()
        {
            Console.WriteLine("[GameAnalytics] EndSession");
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02)
        {
            Console.WriteLine("[GameAnalytics] NewProgressionEvent " + status + " " + progression01 + " " + progression02);
        }
    }
}
