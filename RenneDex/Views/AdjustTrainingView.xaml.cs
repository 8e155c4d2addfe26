/*
 * Code-behind for the XAML page, which binds its texts and button commands to the view model
 * passed in.
 */
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.SessionFeedback;
using Xamarin.Forms;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdjustTrainingView : ContentPage
    {
        public AdjustTrainingViewModel ViewModel { get; }

        public AdjustTrainingView(AdjustTrainingViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves ViewModel null and the binding context unchanged.
            if (vm != null)
            {
                BindingContext = ViewModel = vm;
            }
        }
    }
}
