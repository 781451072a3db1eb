using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(normeRio.Forms.Droid.KeyboardService))]

namespace normeRio.Forms.Droid
{
    /// <summary>
    /// Android implementation of the keyboard service.
    /// </summary>
    public class KeyboardService : IKeyboardService
    {
        private InputMethodManager inputMethodManager;
        private bool wasShown;

        /// <summary>
        /// Occurs when the keyboard is shown.
        /// </summary>
        public event EventHandler KeyboardIsShown;

        /// <summary>
        /// Occurs when the keyboard is hidden.
        /// </summary>
        public event EventHandler KeyboardIsHidden;

        /// <summary>
        /// Constructor of <see cref="KeyboardService"/> class.
        /// Should only be called in <see cref="DependencyService"/>.
        /// </summary>
        [Obsolete("This constructor is obsolete due to our new dependency service. Use static GetWindowInsets() instead")]
        public KeyboardService()
        {
            GetInputMethodManager();
            SubscribeEvents();
        }

        /// <summary>
        /// Called when the state of the global layout has changed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="args">The event args.</param>
        public void OnGlobalLayout(object sender, EventArgs args)
        {
            GetInputMethodManager();

            // Events fire only when the state flips. wasShown holds the last reported state, so
            // repeated layout passes in the same state raise nothing.
            if (!wasShown && IsCurrentlyShown())
            {
                KeyboardIsShown?.Invoke(this, EventArgs.Empty);

                wasShown = true;
            }
            else if (wasShown && !IsCurrentlyShown())
            {
                KeyboardIsHidden?.Invoke(this, EventArgs.Empty);

                wasShown = false;
            }
        }

        /// <summary>
        /// IsAcceptingText counts as "shown", so the state reflects whether a view currently takes
        /// text input.
        /// </summary>
        private bool IsCurrentlyShown()
            => inputMethodManager.IsAcceptingText;

        private void GetInputMethodManager()
        {
            // A Handle of IntPtr.Zero means the managed wrapper has lost its Java object, so a
            // fresh manager is fetched from the application context.
            if (inputMethodManager == null || inputMethodManager.Handle == IntPtr.Zero)
            {
                inputMethodManager = (InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
            }
        }

        /// <summary>
        /// Hooks the decor view of the activity held in Forms.Context, so that activity must
        /// already have a window when the constructor runs.
        /// </summary>
        [Obsolete("This is just here to support the legacy GetWindowInsets() in this project")]
        private void SubscribeEvents()
        {
            ((Activity)Xamarin.Forms.Forms.Context).Window.DecorView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;
        }        
    }
}
