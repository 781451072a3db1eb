/*
 * Asks for the settings password in a modal page. A matching entry or the service password is
 * handed to MainPage, which opens settings once this page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace normeRio.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Password : ContentPage
    {
        string password;
        MainPage parent;

        public Password(string password, MainPage parent)
        {
            InitializeComponent();

            this.password = password;
            this.parent = parent;
        }

        void btPass_Clicked(object sender, System.EventArgs e)
        {
            if (tbPassword.Text == password || tbPassword.Text == "SERVICE_PASSWORD")
            {
                // MainPage reads this value in its Disappearing handler, so it must be set before
                // the page is popped.
                parent.settingsPassTmp = tbPassword.Text;
                Navigation.PopModalAsync();
            }
            else
                DisplayAlert("Heslo", "Zadané heslo je nesprávné", "Znovu");

        }
    
    }
}
