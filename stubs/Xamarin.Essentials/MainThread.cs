// Stand-in for Xamarin.Essentials' MainThread (the library is not usable here): hands the work to
// Xamarin.Forms' main thread.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }
}
