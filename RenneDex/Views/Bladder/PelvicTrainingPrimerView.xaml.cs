namespace RenneDex.Views.Bladder
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using ViewModel = RenneDex.ViewModels.Bladder.PelvicTrainingPrimerViewModel;

    /// <summary>
    /// A view for displaying the pelvic training primer.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PelvicTrainingPrimerView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PelvicTrainingPrimerView"/> class.
        /// </summary>
        /// <param name="viewModel">An instance of the associated ViewModel for this view.</param>
        public PelvicTrainingPrimerView(ViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = this.ViewModel = viewModel;
        }

        /// <summary>
        /// Gets the associated ViewModel for this view.
        /// </summary>
        public ViewModel ViewModel { get; }
    }
}
