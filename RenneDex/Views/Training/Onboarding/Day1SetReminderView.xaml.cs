/*
 * Shows a popup page that binds to a given view model and passes it the page's TimeSelectView
 * element.
 */
using RenneDex.ViewModels.Onboarding;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1SetReminderView : PopupPage
    {
        public Day1SetReminderView(Day1SetReminderViewModel vm)
        {
            InitializeComponent();

            // With a null view model, the page gets no binding context and no element is passed
            // on.
            if (vm != null)
            {
                BindingContext = vm;
                vm.TimeSelectView = TimeSelectView;
            }
        }
    }
}
