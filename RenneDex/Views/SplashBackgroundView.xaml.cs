/*
 * Code-behind whose constructor only loads the compiled markup, where the colour and navigation
 * bar are set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;


namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashBackgroundView : ContentPage
    {
        public SplashBackgroundView()
        {
            // Without this call, neither splash colour nor hidden navigation bar is applied.
            InitializeComponent();
        }
    }
}
