/*
 * Edits a shared Configuration on a page: the constructor copies its values into entry fields, and
 * Save parses them back, persists them, restarts the parent page's timer and closes the modal
 * page. On TV devices, Completed handlers move focus from field to field and end in Save. While
 * the page is visible, it also subscribes to "GlobalKeyUp" messages so that D-pad keys go back,
 * save or start editing. The subscription is added in OnAppearing and removed in OnDisappearing.
 * The interface declares keyboard-visibility events for an implementer to raise.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace normeRio.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// The caller's object; Save writes the edited values straight into it and then calls its
        /// saveConf.
        /// </summary>
        Configuration conf;
        /// <summary>
        /// Page whose timer Save restarts once the new values have been stored.
        /// </summary>
        MainPage parent;
        /// <summary>
        /// Stays true until the first D-pad key other than left or right has put focus on the first
        /// field.
        /// </summary>
        bool firstUse;

        public Settings(Configuration conf, MainPage parent)
        {
            InitializeComponent();
            this.conf = conf;
            this.parent = parent;
            firstUse = true;
            tbIP.Text = conf.ServerIP;
            tbPort.Text = conf.ServerPort.ToString();
            tbIDulohy.Text = conf.ServerIDuloha.ToString();
            tbInterval.Text = conf.ServerInterval.ToString();
            tbIntervalErr.Text = conf.ServerDelayErr.ToString();
            tbOrientation.Text = conf.Orientation.ToString();
            tbHeslo.Text = conf.SettingsPassword;

            // On TV, each entry's Completed handler hands focus to the next field in screen order,
            // and the last one saves, so the whole form can be filled with a remote.
            if(Device.Idiom == TargetIdiom.TV)
            {
                lbVerze.Text += ", Android TV ovládání: Vlevo = zpět, Vpravo = uložit, Dolů = editace";

                tbIP.Completed += delegate
                {
                    tbIP.Unfocus();
                    tbPort.Focus();
                };

                tbPort.Completed += delegate
                {
                    tbPort.Unfocus();
                    tbIDulohy.Focus();
                };

                tbIDulohy.Completed += delegate
                {
                    tbIDulohy.Unfocus();
                    tbInterval.Focus();
                };

                tbInterval.Completed += delegate
                {
                    tbInterval.Unfocus();
                    tbIntervalErr.Focus();
                };

                tbIntervalErr.Completed += delegate
                {
                    tbIntervalErr.Unfocus();
                    tbOrientation.Focus();
                };

                tbOrientation.Completed += delegate
                {
                    tbOrientation.Unfocus();
                    tbHeslo.Focus();
                };

                tbHeslo.Completed += delegate
                {
                    tbHeslo.Unfocus();
                    Save();
                };
            }
        }

        private void btSave_Clicked(object sender, EventArgs e)
        {
            Save();
        }

        void Save()
        {
            // Parsing stops at the first field that fails, and nothing in conf changes unless all
            // five numeric fields parse; for example, a port of "80a" shows the alert and leaves
            // the page open with the old configuration intact.
            if (!int.TryParse(tbPort.Text, out int port) || !int.TryParse(tbIDulohy.Text, out int idUlohy) || !int.TryParse(tbInterval.Text, out int interval)
                || !int.TryParse(tbIntervalErr.Text, out int intervalErr) || !int.TryParse(tbOrientation.Text, out int orientation))
            {
                DisplayAlert("Nastavení", "Zadejte čísla do číselných polí", "Znovu");
                return;
            }
            conf.ServerIP = tbIP.Text;
            conf.ServerPort = port;
            conf.ServerIDuloha = idUlohy;
            conf.ServerInterval = interval;
            conf.ServerDelayErr = intervalErr;
            conf.Orientation = orientation;
            conf.SettingsPassword = tbHeslo.Text;
            // Runs only after every field has been copied into conf; the timer restart and the
            // modal close follow it.
            conf.saveConf();
            parent.StartTimer(true);
            Navigation.PopModalAsync();
        }
        
        protected override void OnAppearing()
        {
            // Only TV devices subscribe; the matching Unsubscribe in OnDisappearing stops key
            // messages from reaching this page once it is hidden.
            if(Device.Idiom == TargetIdiom.TV)
                MessagingCenter.Subscribe<Xamarin.Forms.Application, string>(this, "GlobalKeyUp",
                (sender, evt) =>
                {
                    UseDpad(evt);
                });

            base.OnAppearing();
        }
        
        void UseDpad(string evt)
        {
            // Left acts as Back and right saves. Any other key focuses the IP field the first time
            // only, and after that it does nothing here.
            if (evt == "DpadLeft")
            {
                base.SendBackButtonPressed();
            }
            else if (evt == "DpadRight")
            {
                Save();
            }
            else if (firstUse)
            {
                tbIP.Focus();
                firstUse = false;
            }
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application, string>(this, "GlobalKeyUp");
        }
    }

    /// <summary>
    /// When implemented event KeyboardIsShown and KeyboardIsHidden are require to be triggered.
    /// </summary>
    public interface IKeyboardService
    {
        /// <summary>
        /// Event needs to be triggered once the keyboard is visible.
        /// </summary>
        event EventHandler KeyboardIsShown;

        /// <summary>
        /// Event needs to be triggered once the keybaord is hidden.
        /// </summary>
        event EventHandler KeyboardIsHidden;
    }
}
