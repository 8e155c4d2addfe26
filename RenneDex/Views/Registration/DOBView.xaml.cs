/*
 * Page that collects a date of birth and first and last name. It hands its picker and name entry
 * controls to a view model and binds the page to it. The view model comes from the constructor, or
 * is resolved in OnAppearing when none is held. OnDisappearing disposes and clears it, so each
 * later appearance resolves a fresh one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using RenneDex.ViewModels.Registration;
using RenneDex.Controls;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DOBView : ContentPage
    {
        /// <summary>
        /// Null until a view model is supplied or resolved, and again after OnDisappearing;
        /// OnAppearing checks this to decide whether to resolve one.
        /// </summary>
        private DOBViewModel viewModel;

        public DOBView(DOBViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
                viewModel.DatePickerControl = DOBPicker;
                viewModel.FirstNameEntry = FirstName;
                viewModel.LastNameEntry = LastName;
            }

            // The Next button starts disabled whether or not a view model was passed in.
            NextButton.IsEnabled = false;
        }
        protected override void OnAppearing()
        {
            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<DOBViewModel>();
                BindingContext = viewModel;
                viewModel.DatePickerControl = DOBPicker;
                viewModel.FirstNameEntry = FirstName;
                viewModel.LastNameEntry = LastName;
                // Only this path links the picker's ReturnYearCommand to NextCommand; a view model
                // passed to the constructor is not given this link.
                DOBPicker.ViewModel.ReturnYearCommand = viewModel.NextCommand;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (viewModel != null)
            {
                // Dispose runs before the reference is cleared, so the next OnAppearing never
                // reuses a disposed instance.
                viewModel.Dispose();
                viewModel = null;
            }
            base.OnDisappearing();
        }
    }
}
