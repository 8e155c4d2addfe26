/*
 * Builds the home screen by resolving its view model, giving it the calendar control, binding it
 * to the content, wiring the right-arrow tap and starting initialization.
 */
namespace RenneDex.Views
{
    using RenneDex.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using Xamarin.CommunityToolkit.Effects;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeScreenView : ContentView
    {
        public HomeScreenView()
        {
            InitializeComponent();
            var viewModel = AutoFacResolver.Resolve<HomeScreenViewModel>();
            viewModel.Calendar = Calendar;
            Content.BindingContext = viewModel;
            // Tap arguments are ignored; the command runs with a null parameter.
            RightArrow.AssignOnTappedHandler((_, __) => viewModel.ShowHowItWorksVideo.Execute(null));
            // A constructor cannot await, so Init is queued on the main thread and may finish
            // after the view is returned.
            Device.BeginInvokeOnMainThread(async () => await viewModel.Init());
        }
    }
}
