/*
 * Full page showing only an empty view_background-coloured area, with no navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankBackgroundView : ContentPage
    {
        public BlankBackgroundView()
        {
            // Builds the XAML-defined layout and colours.
            InitializeComponent();
        }
    }
}
