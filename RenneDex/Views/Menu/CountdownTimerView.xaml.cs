/*
 * Page that binds a countdown timer view model, passes whole-number slider values to it, and
 * disposes it whenever the page disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountdownTimerView : ContentPage
    {
        private readonly CountdownTimerViewModel viewModel;

        public CountdownTimerView(CountdownTimerViewModel vm)
        {
            InitializeComponent();
            // A null view model leaves the field and the binding context unset, so slider changes
            // are then ignored.
            if(vm != null)
            {
                this.viewModel = vm;
                BindingContext = viewModel;
            }
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            base.OnDisappearing();
        }

        void TimeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if(viewModel != null)
            {
                // Math.Round defaults to rounding halves to even, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                var time = Math.Round(TimeSlider.Value);
                viewModel.OnCountdownTimeChanged(time);
            }
        }
    }
}
