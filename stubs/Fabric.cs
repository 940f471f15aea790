// Stand-in for the Fabric (Crashlytics) crash reports SDK: Initialize prints one line.
using System;

namespace Fabric.Runtime
{
    public static class Fabric
    {
        public static void Initialize()
        {
            Console.WriteLine("[Fabric] Initialize");
        }
    }
}
