/*
 * Page code-behind that only loads the compiled XAML layout; the bindings supply every text,
 * answer state and command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Internals;

namespace RenneDex.Views.Likert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikertView : ContentPage
    {
        public LikertView ()
        {
            // Named elements such as NextButton stay null until this call runs.
            InitializeComponent ();
        }
    }
}
