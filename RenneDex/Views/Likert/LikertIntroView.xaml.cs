/*
 * Builds the intro page, passing its svg control to a container-resolved LikertViewModel that
 * becomes the binding source.
 */
using RenneDex.Controls;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Likert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikertIntroView : ContentPage
    {
        public LikertIntroView()
        {
            InitializeComponent();
            var viewModel = AutoFacResolver.Resolve<LikertViewModel>();
            // Runs after InitializeComponent, which creates svg from the XAML.
            viewModel.SVGControl = svg;
            BindingContext = viewModel;
        }
    }
}
