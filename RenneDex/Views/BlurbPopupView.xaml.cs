/*
 * Shows a blurb control in a page and connects it to a BlurbPopupViewModel. The view model comes
 * from the constructor or, if none was given, is resolved through AutoFacResolver on first
 * appearance. It receives the control and a callback that turns the app's back button on or off.
 * Each appearance adds a tap recognizer to the blurb label that forwards taps to the view model,
 * and each disappearance removes it and disposes the view model.
 */
using System;
using RenneDex.Controls;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlurbPopupView : ContentPage
    {
        /// <summary>
        /// Stays null until the constructor or OnAppearing sets it; OnDisappearing disposes it but
        /// keeps the reference.
        /// </summary>
        private BlurbPopupViewModel viewModel;

        public BlurbPopupView(BlurbPopupViewModel vm)
        {
            this.InitializeComponent();
            if (vm != null)
            {
                this.viewModel = vm;
                this.viewModel.BlurbControl = this.MyBlurbControl;
                this.viewModel.ShowBackArrow = ShowBackArrow;
                this.BindingContext = this.viewModel;
            }
        }

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.viewModel == null)
            {
                this.viewModel = AutoFacResolver.Resolve<BlurbPopupViewModel>();
                this.viewModel.BlurbControl = this.MyBlurbControl;
                this.viewModel.ShowBackArrow = ShowBackArrow;
                this.BindingContext = this.viewModel;
            }

            this.MyBlurbControl.SVGControl.ClearTouchActions(true);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TouchGestureOnTapped;
            // A new recognizer is added on every appearance, so OnDisappearing must clear the list
            // or one tap would fire the handler once per earlier appearance.
            this.MyBlurbControl.BlurbLabelControl.GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing before clearing drops the recognizers' delegate references to this
            // page.
            foreach(var recognizer in this.MyBlurbControl.BlurbLabelControl.GestureRecognizers)
                if (recognizer is TapGestureRecognizer tap_gesture)
                    tap_gesture.Tapped -= this.TouchGestureOnTapped;
            
            this.MyBlurbControl.BlurbLabelControl.GestureRecognizers.Clear();
            
            this.viewModel.Dispose();
            base.OnDisappearing();
        }

        #endregion

        private void TouchGestureOnTapped(object sender, EventArgs e)
        {
            // Passes the control's current Blurb; the `as` cast yields null if the args are not
            // TappedEventArgs.
            this.viewModel?.OnBlurbTapped(this.MyBlurbControl.Blurb, e as TappedEventArgs);
        }

        public void ShowBackArrow(bool show)
        {
            var app = AutoFacResolver.Resolve<App>();
            
            // While enabled, the app's back button calls BackArrowPressed, which asks the view
            // model for the previous blurb.
            if (show)
                app.EnableBackButton(this, this.BackArrowPressed);
            else
                app.DisableBackButton(this);
        }

        public void BackArrowPressed(object sender, EventArgs args)
        {
            this.viewModel?.PreviousBlurb(false);
        }
    }
}
