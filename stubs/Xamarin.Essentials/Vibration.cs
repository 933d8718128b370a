// Stands in for Xamarin.Essentials.Vibration: the host has no vibrator, so each vibration is
// printed to the console with its length.
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            Vibrate(TimeSpan.FromMilliseconds(duration));
        }

        public static void Vibrate(TimeSpan duration)
        {
            Console.WriteLine("[vibrate] " + duration.TotalMilliseconds + " ms");
        }
    }
}
