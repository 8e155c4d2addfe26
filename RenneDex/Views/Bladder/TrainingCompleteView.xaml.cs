/*
 * Sets up the training-complete page: it stores the app, loads the XAML layout, binds the page to
 * the given view model, then has the app set the page title.
 */
using RenneDex.Controls.ViewModels;
using RenneDex.ViewModels.Bladder;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Strings;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingCompleteView : ContentPage
    {
        private readonly App _app;
        public TrainingCompleteView(TrainingCompleteViewModel viewModel, App app)
        {
            _app = app;
            InitializeComponent();

            // Gives the XAML's Next button its NextCommand.
            BindingContext = viewModel;

            _app.SetPageTitle(this, AppResources.Bladder_PelvicTraining, svgDataType: SvgDataType.SvgImage, fontFamily: "BoldFont");
		}
    }
}
