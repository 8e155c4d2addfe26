/*
 * Page bound to a supplied rating view model; each slider move is stored as a whole-number
 * promoter score, then the view model is asked to update its colour.
 */
using RenneDex.ViewModels.Feedback;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RenneDex.Views.Feedback
{
    public partial class AppRatingView : ContentPage
    {
        private readonly AppRatingViewModel viewModel;
        public AppRatingView(AppRatingViewModel vm)
        {
            InitializeComponent();
            // A null view model leaves the field unset and the page without a binding context.
            if (vm is null)
                return;

            viewModel = vm;

            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BranelinScrollView.ForceUpdate(0);
        }

        public void OnNpsSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round defaults to banker's rounding, so 6.5 becomes 6 and 7.5 becomes 8.
            viewModel.PromoterScore = (int)Math.Round(e.NewValue);
            // Runs after the score is stored, so it sees the new value.
            viewModel.UpdateColorForCurrentScore();
        }
    }
}
