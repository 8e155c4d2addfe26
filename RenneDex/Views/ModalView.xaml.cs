/*
 * Builds a popup page from compiled XAML and, given a view model, binds to it and passes it the
 * page's scroll view.
 */
using RenneDex.Controls;
using RenneDex.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Easing = Xamarin.Forms.Easing;
using Frame = Xamarin.Forms.Frame;
using Label = Xamarin.Forms.Label;
using StackLayout = Xamarin.Forms.StackLayout;

namespace RenneDex.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ModalView : PopupPage
    {
        public ModalView( ModalViewModel viewModel )
        {
            InitializeComponent();

            if( viewModel != null )
            {
                BindingContext = viewModel;
                // This must follow InitializeComponent, which creates the named ModalScrollView.
                // With a null view model the page gets no binding context.
                viewModel.ModalScrollView = ModalScrollView;
            }
        }
    }
}
