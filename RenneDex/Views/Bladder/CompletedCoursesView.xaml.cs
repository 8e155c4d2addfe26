/*
 * The bladder courses the member has finished, each a card that starts the course again. The app
 * shows the busy popup and pushes the page; loading the list (Init) hides it.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedCoursesView : ContentPage
    {
        private readonly CompletedCoursesViewModel _viewModel;

        public CompletedCoursesView(CompletedCoursesViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.Init();
        }
    }
}
