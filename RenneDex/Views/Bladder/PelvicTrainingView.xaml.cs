using System;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    /// <summary>
    ///     Pelvic Training view XAML class
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PelvicTrainingView : ContentPage
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PelvicTrainingView" /> class.
        /// </summary>
        /// <param name="viewModel">View Model for Pelvic Training</param>
        public PelvicTrainingView(PelvicTrainingViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = viewModel;
            ViewModel.ResumeAnimation = ElevatorView.ResumeAnimation;
            ViewModel.PauseAnimation = ElevatorView.PauseAnimation;
            ViewModel.PlayAnimation = ElevatorView.PlayAnimation;
        }

        /// <summary>
        ///     Gets the view model.
        /// </summary>
        /// <value>
        ///     The view model.
        /// </value>
        public PelvicTrainingViewModel ViewModel { get; }

        private async void ElevatorView_OnAnimationComplete(object sender, EventArgs e)
        {
            await ViewModel.OnAnimationComplete();
        }
    }
}
