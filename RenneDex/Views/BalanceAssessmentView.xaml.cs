/*
 * Connects the balance assessment page to its view model. The constructor builds the layout, sets
 * the view model as binding context, and gives it three callbacks. The first retitles the page
 * when the assessment phase starts. The second re-measures the scroll view on each new question.
 * The third shows or hides the app's back button.
 */
using RenneDex.Controls.ViewModels;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceAssessmentView : ContentPage
    {
        private readonly App _app;

        public BalanceAssessmentViewModel ViewModel { get; }

        public BalanceAssessmentView(BalanceAssessmentViewModel viewModel, App app)
        {
            // Must come first, because it creates InfoIcon, ChecklistSvgControl and
            // MainScrollView, which the icon loading and CurrentQuestionChanged use.
            InitializeComponent();

            BindingContext = ViewModel = viewModel;
            ViewModel.UpdateBackVisibility = UpdateBackVisibility;
            ViewModel.CurrentQuestionChanged = CurrentQuestionChanged;
            ViewModel.CurrentViewPhaseChanged = CurrentViewPhaseChanged;

            _app = app;

            // Any exception while loading an icon is swallowed, so the page still opens; if the
            // first load throws, the second is not attempted.
            try
            {
                SVGServices.LoadImageFromFile(InfoIcon, "RenneDex.Graphics.Icon_Info.svg", (Color)Application.Current.Resources["SystemBlueB300"]);
                SVGServices.LoadImageFromFile(ChecklistSvgControl, "RenneDex.Graphics.Checklist.svg", Color.Black);
            }
            catch
            {
            }
        }

        private void CurrentViewPhaseChanged(BalanceAssessmentViewModel.ViewPhase currentViewPhase)
        {
            if (currentViewPhase == BalanceAssessmentViewModel.ViewPhase.Assessment)
            {
                _app.SetPageTitle(this, AppResources.BalanceAssessment, svgDataType: SvgDataType.SvgImage, fontFamily: "BoldFont");
            }
        }

        private void CurrentQuestionChanged()
        {
            MainScrollView.ForceUpdate();
        }

        private void UpdateBackVisibility(bool isVisible)
        {
            if (isVisible)
                _app.EnableBackButton(this, ViewModel);
            else
                _app.DisableBackButton(this);
        }
    }
}
