/*
 * Popup page showing only an empty area in the view_background colour.
 */
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankBackgroundPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public BlankBackgroundPopup()
        {
            // Applies the XAML's background colour and hidden navigation bar.
            InitializeComponent();
        }
    }
}
