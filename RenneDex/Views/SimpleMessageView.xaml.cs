/*
 * Code-behind for a page that binds its view model and refreshes the scroll control each time the
 * page appears, after the base handler has run.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleMessageView : ContentPage
    {
        public SimpleMessageViewModel ViewModel { get; }

        public SimpleMessageView(SimpleMessageViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves both BindingContext and ViewModel unset, so the bindings
            // show nothing.
            if (vm != null)
            {
                BindingContext = ViewModel = vm;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BranelinScrollView.ForceUpdate();
        }
    }
}
