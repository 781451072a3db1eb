using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace normeRio.Forms
{
    /// <summary>
    /// Both fields stay null when a fetch fails, and Refresh then leaves the shown page as it is.
    /// </summary>
    class StrStr
    {
        public string baseUrl;
        public string html;

        public StrStr(string baseUrl, string html)
        {
            this.baseUrl = baseUrl;
            this.html = html;
        }

        public StrStr()
        {
        }
    }

    public partial class MainPage : ContentPage
    {
        public Configuration conf;
        public string settingsPassTmp;
        private string HTMLold;
        private string HTMLnew;
        private string HTMLbaseUrl;
        private string currentAddr;

        bool tmrContinue;
        bool tmrErrContinue;
        int tmrGeneration; // only the timers of the last StartTimer go on
        DateTime lastUpdate;

        public MainPage()
        {
            InitializeComponent();

            conf = new Configuration(); // set deafults
            // Stored settings, when present, replace the defaults built on the line above.
            if (Application.Current.Properties.ContainsKey("settings"))
                conf = JsonConvert.DeserializeObject<Configuration>(Application.Current.Properties["settings"].ToString());

            StartTimer();
            var keyboardService = DependencyService.Get<IKeyboardService>();
            keyboardService.KeyboardIsShown += KeyboardService_KeyboardIsShown;
            keyboardService.KeyboardIsHidden += KeyboardService_KeyboardIsHidden;
        }

        private void KeyboardService_KeyboardIsHidden(object sender, EventArgs e)
        {
            // Passing false keeps the address reached through a followed link instead of
            // rebuilding it from the configuration.
            StartTimer(false);
        }

        private void KeyboardService_KeyboardIsShown(object sender, EventArgs e)
        {
            StopTimer();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Values other than 0, 1 and 2 send no orientation request.
            if (conf.Orientation == 0)
                MessagingCenter.Send(this, "SetLandscape");
            else if (conf.Orientation == 1)
                MessagingCenter.Send(this, "SetPortraitL");
            else if (conf.Orientation == 2)
                MessagingCenter.Send(this, "SetPortraitR");

            // tmrContinue is false only after StopTimer. So this resumes polling at currentAddr
            // when Back led away and nothing was saved.
            if (!tmrContinue) // back from the password or settings page without saving
                StartTimer(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Polling pauses while the password or settings page is up. OnAppearing or
            // Settings.Save restarts it.
            StopTimer();
            if (conf.SettingsPassword != null && conf.SettingsPassword != "")
            {
                var passPage = new Password(conf.SettingsPassword, this);
                passPage.Disappearing += PassPage_Disappearing;
                Navigation.PushModalAsync(passPage); // routes asynchronously to setting page
            }
            else
            {
                Navigation.PushModalAsync(new Settings(conf, this)); // routes asynchronously to setting page
            }

            // Returning true consumes Back, so it always opens the password or settings flow and
            // never leaves the page.
            return true;
        }

        private void PassPage_Disappearing(object sender, EventArgs e)
        {
            // On a match the entry is cleared, so the next dismissal of a password page needs a
            // new matching entry. The literal on the right also matches.
            if (settingsPassTmp == conf.SettingsPassword || settingsPassTmp == "SERVICE_PASSWORD")
            {
                settingsPassTmp = null;
                Navigation.PushModalAsync(new Settings(conf, this)); // routes asynchronously to setting page
            }
        }

        public void StartTimer(bool addrFromConfig = true)
        {
            if (addrFromConfig)
                currentAddr = "http://" + conf.ServerIP + ":" + conf.ServerPort + "/slip/" + conf.ServerIDuloha;

            Refresh();
            // Refresh is async void and returns at its first await, so these flags are set while
            // that fetch is still running.
            tmrContinue = true;
            tmrErrContinue = true;

            // Each call bumps the generation. Timers from earlier calls return false on their next
            // tick and end. The killswitch flags alone could not do this, because the lines above
            // set them true again before old timers tick.
            var generation = ++tmrGeneration;
            // ServerInterval is in seconds: 2 gives one fetch about every 2 s, on top of the one
            // Refresh started above.
            Device.StartTimer(TimeSpan.FromSeconds(conf.ServerInterval), () => generation == tmrGeneration && DoRefresh());
            // The error check runs every second whatever the poll interval is.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => generation == tmrGeneration && DoErrPage()); 
        }

        public void StopTimer()
        {
            tmrContinue = false;
            tmrErrContinue = false;
        }

        public bool DoRefresh()
        {
            if (!tmrContinue) return false; // killswitch

            Refresh();
            if (!tmrContinue) return false; // killswitch

            return true;
        }

        public bool DoErrPage()
        {
            if (!tmrErrContinue) return false; // killswitch

            // lastUpdate changes only on a successful fetch and starts at DateTime.MinValue. So
            // before the first success this passes at once. With ServerDelayErr 3, the error page
            // appears once more than 3 s pass without a success.
            if ((DateTime.Now - lastUpdate).TotalSeconds > conf.ServerDelayErr)
            {
                try
                {                    
                    webView.Source = new HtmlWebViewSource { Html = conf.defHTML }; // err obrazovka        
                    // Recording the error HTML as shown makes the next good fetch differ from it,
                    // so the task page returns even if its content never changed.
                    HTMLold = conf.defHTML;
                }
                catch (Exception)
                {

                }

            }

            if (!tmrErrContinue) return false; // killswitch

            return true;
        }


        public async void Refresh()
        {
            var content = await HttpClientRefresh();
            HTMLbaseUrl = content.baseUrl;
            HTMLnew = content.html;

            // Only non-empty HTML that differs from what is shown reloads the view. A failed fetch
            // gives null and keeps the current page.
            if (HTMLnew != null && HTMLnew != "" && HTMLnew != HTMLold)
                RefreshPage(HTMLbaseUrl, HTMLnew);
        }

        async Task<StrStr> HttpClientRefresh()
        {
            StrStr content = new StrStr();
            using (var client = new HttpClient())
            {
                // Each tick starts its own request, so with a slow server several can be in flight
                // at once.
                client.Timeout = TimeSpan.FromSeconds(120);

                try
                {
                    content.html = await client.GetStringAsync(currentAddr);
                    lastUpdate = DateTime.Now;

                    content.baseUrl = new Uri(currentAddr).GetLeftPart(UriPartial.Authority);
                }
                catch (Exception)
                {
                    return content;
                }
            }
            return content;
        }

        private void RefreshPage(string baseurl, string htmlstring)
        { // aktualizuje stranku, focus na webView otestuje me tablet
            try
            {
                // pokud se pouzil focus, pak nefunguje restart na rucni rezim zmacknutim tabletu
                // pokud se focus zrusi, pak se v konfiguraci nedostanu do policek s textem
                webView.Focus(); 
                webView.Source = new HtmlWebViewSource { BaseUrl = currentAddr, Html = htmlstring };
                HTMLold = htmlstring;
            }
            catch (Exception)
            {

            }

        }

        void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // This method will be invoked each time the WebView navigates to a new URL. Itgives us the opportunity to monitor
            // the URL being navigated to, and allows us to supply our own navigation implementation if necessary

            // If the URL being navigated to corresponds to actual content that needs loading, then we can
            // decide not to implement a custom navigation implementation, permitting the default WebView
            // navigation process to occur.
            if ((e.Url.Contains("/slip/")) && (currentAddr != e.Url))
            {
                // Only addresses containing "/slip/" become the polled address. Other links are
                // shown, but polling stays on the previous address.
                currentAddr = e.Url;
            }
        }
    }
}
