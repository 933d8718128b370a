// Stands in for Xamarin.Essentials.MainThread: runs the action on the app's main thread through
// Xamarin.Forms, as the platform implementation does.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
