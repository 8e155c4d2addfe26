/*
 * Xamarin.Forms page that binds to a shared survey view model and hands it the page's svg control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Training;

namespace RenneDex.Views.Training.CustomSurvey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSurveyIntroView : ContentPage
    {
        public CustomSurveyViewModel ViewModel { get; }
        public CustomSurveyIntroView(CustomSurveyViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = viewModel;
            // Must follow InitializeComponent, which creates svg from the XAML.
            ViewModel.SVGControl = svg;
        }
    }
}
