/*
 * Shows the two-per-day training info page, binding it to the supplied view model and, each time
 * the page appears, logging a screen-view event before updating its scroll view.
 */
using RenneDex.AppTracking;
using RenneDex.ViewModels.Training.MultiDayTraining;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.MultiDayTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiDayLearnMoreView
    {
        private readonly MultiDayLearnMoreViewModel _viewModel;
        public MultiDayLearnMoreView(MultiDayLearnMoreViewModel vm)
        {
            InitializeComponent();
            BindingContext = _viewModel = vm;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning to the page logs another
            // view.
            AutoFacResolver.Resolve<IEventService>().TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "name", "2 per day info" } });
            BranelinScrollView.ForceUpdate(0);
        }
    }
}
