/*
 * Resolves the lessons tab's view model, makes it the content's binding context so the cards bind
 * to CourseLessons, then initializes it.
 */
using RenneDex.ViewModels.TabbedContent;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseHubLessonsView : ContentView
    {
        CourseHubLessonsViewModel ViewModel { get; }

        public CourseHubLessonsView()
        {
            InitializeComponent();

            Content.BindingContext = ViewModel = AutoFacResolver.Resolve<CourseHubLessonsViewModel>();

            // Init is posted to the main thread, so it runs after the constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.Init();
            });
        }
    }
}
