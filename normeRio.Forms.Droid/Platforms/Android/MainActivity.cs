/*
 * The launcher activity, also listed for the TV launcher, starts Xamarin.Essentials and
 * Xamarin.Forms full-screen, keeps the display awake and loads App. MessagingCenter links it to
 * the shared code both ways: messages from MainPage set the screen orientation, and each key
 * release goes out as "GlobalKeyUp" with the key name. Permission results pass through
 * Xamarin.Essentials before the base handler.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Views;
using normeRio.Forms.Droid;
using normeRio;


namespace normeRio.Forms.Droid
{
    [Activity(Label = "plusDisplay", Icon = "@drawable/plusDisplay", Theme = "@style/MyTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Android.Content.Intent.ActionMain }, AutoVerify = true, Categories = new[] { Android.Content.Intent.CategoryLeanbackLauncher })]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layout resources and the fullscreen flag are set ahead of base.OnCreate, so
            // they are in place before the Forms activity builds its views.
            TabLayoutResource = Xamarin.Forms.Platform.Android.Resource.Layout.Tabbar;
            ToolbarResource = Xamarin.Forms.Platform.Android.Resource.Layout.Toolbar;

            Window.AddFlags(WindowManagerFlags.Fullscreen);

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Only messages whose sender is a MainPage reach these handlers; "SetPortraitL" gives
            // normal portrait and "SetPortraitR" upside-down portrait.
            Xamarin.Forms.MessagingCenter.Subscribe<MainPage>(this, "SetLandscape", (sender) =>
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
            });

            Xamarin.Forms.MessagingCenter.Subscribe<MainPage>(this, "SetPortraitL", (sender) =>
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            });

            Xamarin.Forms.MessagingCenter.Subscribe<MainPage>(this, "SetPortraitR", (sender) =>
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.ReversePortrait;
            });

            // Despite its name, this only switches KeepScreenOn on, and it does so before
            // LoadApplication.
            ToggleScreenLock();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials must see the result to finish its own permission requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // The key is sent by name, e.g. Keycode.DpadCenter becomes "DpadCenter", and the base
            // result is still returned so normal key handling goes on.
            Xamarin.Forms.MessagingCenter.Instance.Send(Xamarin.Forms.Application.Current, "GlobalKeyUp", keyCode.ToString());

            return base.OnKeyUp(keyCode, e);
        }

        public void ToggleScreenLock()
        {
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
        }
    }
}
