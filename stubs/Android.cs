// Stand-in for Mono.Android (Xamarin.Android's binding of the Android API): only the members that plusDisplay calls,
// backed by the stand-in device in AndroidDevice.cs. Nothing here is drawn: what a call changes on the screen is printed.
using System;
using System.Reflection;
using StandIn;

namespace Android.App
{
    /// <summary>
    /// These Android types keep values in fields and do no platform work: what Android would change
    /// on the device, such as the orientation or the window flags, is only printed through
    /// AndroidDevice.Print.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; } = new Application();
    }

    public class Activity : Content.Context
    {
        Content.PM.ScreenOrientation requestedOrientation = Content.PM.ScreenOrientation.Unspecified;

        public Views.Window Window { get; } = new Views.Window();

        public Content.PM.ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            // The value is only stored and printed, whereas on Android setting it can rotate the
            // screen.
            set { requestedOrientation = value; AndroidDevice.Print("[orientation] " + value); }
        }

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
            => AndroidDevice.Print("[activity] " + GetType().GetCustomAttribute<ActivityAttribute>()?.Label);

        public virtual bool OnKeyUp([Runtime.GeneratedEnum] Views.Keycode keyCode, Views.KeyEvent e)
        {
            if (keyCode != Views.Keycode.Back)
                return false;
            AndroidDevice.Back();
            return true;
        }

        // The stand-in device asks for no permission, so no answer comes here.
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Content.PM.Permission[] grantResults)
        {
        }

        internal void Create(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";

        public object GetSystemService(string name)
            => name == InputMethodService ? AndroidDevice.InputMethodManager : null;
    }

    public static class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLeanbackLauncher = "android.intent.category.LEANBACK_LAUNCHER";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        ReversePortrait = 9,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // Resource ids are the constants of the generated Resource class; the stand-in loads no library whose ids would move.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }

    public enum Keycode
    {
        Back = 4,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
    }

    public class KeyEvent
    {
    }

    public class Window
    {
        internal WindowManagerFlags Flags { get; private set; }

        public View DecorView { get; } = new View();

        public void AddFlags(WindowManagerFlags flags) => SetFlags(Flags | flags);

        internal void SetFlags(WindowManagerFlags flags)
        {
            Flags = flags;
            AndroidDevice.Print("[window] " + flags);
        }
    }

    public class View
    {
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
    }

    public class ViewTreeObserver
    {
        /// <summary>
        /// This event is raised only by DispatchOnGlobalLayout, which the device calls after each
        /// command, and not on layout passes as on Android.
        /// </summary>
        public event EventHandler GlobalLayout;

        internal void DispatchOnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager
    {
        // The soft keyboard takes text while an entry has the focus.
        public bool IsAcceptingText => AndroidDevice.Focused is Xamarin.Forms.Entry;

        public IntPtr Handle { get; } = new IntPtr(1);
    }
}

namespace Android.Webkit
{
    public class WebView
    {
        public WebSettings Settings { get; } = new WebSettings();
    }

    public class WebSettings
    {
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10; wv) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
        public bool UseWideViewPort { get; set; }
    }
}
