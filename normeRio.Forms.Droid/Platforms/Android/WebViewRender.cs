/*
 * Registered as the renderer for every Xamarin.Forms WebView, it adjusts the native WebView once
 * one is attached: media may play without a tap, a fixed desktop Firefox user agent is sent, and
 * the page's viewport width is used.
 */
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(normeRio.Forms.Droid.WebViewRender))]

namespace normeRio.Forms.Droid
{
    [System.Obsolete("This class is obsolete since the HtmlWebViewSource has been removed. Save page to file and load from there.")]
    public class WebViewRender : WebViewRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<
                  Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Also runs when an element is detached (NewElement null), so settings are applied
            // only on attach.
            if (Control != null && e.NewElement != null)
            {
                SetupControlSettings();
            }
        }

        private void SetupControlSettings()
        {
            Control.Settings.MediaPlaybackRequiresUserGesture = false;
            Control.Settings.UserAgentString =
                "Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.0.4) Gecko/20100101 Firefox/4.0";
            Control.Settings.UseWideViewPort = true;
        }
    }
}
