/*
 * Makes the injected view model the page's binding context, loads the markup, then sets the page
 * title from the cached current course title followed by a quiz title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class QuizRetakePrimerView : global::Xamarin.Forms.ContentPage
    {
        private readonly RenneDex.DataAccess.Services.IDataCache _dataCache;

        public RenneDex.ViewModels.Bladder.QuizPrimerRetakeViewModel ViewModel { get; }

        public QuizRetakePrimerView (RenneDex.ViewModels.Bladder.QuizPrimerRetakeViewModel viewModel, App app, RenneDex.DataAccess.Services.IDataCache dataCache)
        {
            _dataCache = dataCache;
            BindingContext = ViewModel = viewModel;
            InitializeComponent ();
            // If no current course or course entry is cached, the null-conditional chain yields
            // null, and string concatenation then leaves just the quiz title.
            app.SetPageTitle(this, _dataCache.CurrentEducationCourse?.EducationCourse?.CourseTitle + RenneDex.Strings.AppResources.Bladder_Education_Quiz_Title, null, RenneDex.Controls.ViewModels.SvgDataType.SvgImage, "BoldFont");
        }
    }
}
