// Stand-in for Xamarin.Essentials: only the members that plusDisplay calls, on the stand-in device in AndroidDevice.cs.
using Android.App;
using Android.OS;
using Android.Views;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity Activity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => Activity = activity;

        // The stand-in device asks for no permission, so there is no request to complete.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn
        {
            get => (Platform.Activity.Window.Flags & WindowManagerFlags.KeepScreenOn) != 0;
            set
            {
                var window = Platform.Activity.Window;
                window.SetFlags(value ? window.Flags | WindowManagerFlags.KeepScreenOn : window.Flags & ~WindowManagerFlags.KeepScreenOn);
            }
        }
    }
}
