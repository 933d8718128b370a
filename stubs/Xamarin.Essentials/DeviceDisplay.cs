// Stands in for Xamarin.Essentials.DeviceDisplay: the host has no screen to keep on, so a change
// is printed to the console.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        static bool keepScreenOn;

        public static bool KeepScreenOn
        {
            get { return keepScreenOn; }
            set
            {
                keepScreenOn = value;
                Console.WriteLine("[screen] keep on: " + (value ? "yes" : "no"));
            }
        }
    }
}
