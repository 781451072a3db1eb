/*
 * Sets up the app by loading its XAML and showing MainPage as the root page; the lifecycle hooks
 * do nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace normeRio.Forms
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new normeRio.Forms.MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
