/*
 * Code-behind for the registration welcome page, whose layout and colours come entirely from its
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView : ContentPage
    {
        public WelcomeView(WelcomeViewModel vm)
        {
            // Builds the page from XAML, so the SplashColor static resource must be defined or
            // loading fails.
            InitializeComponent();
        }
    }
}
