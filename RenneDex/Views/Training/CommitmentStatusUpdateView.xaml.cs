/*
 * Shows a compiled XAML page bound to the view model given at construction, which is also kept in
 * a public field.
 */
using RenneDex.ViewModels.Training;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommitmentStatusUpdateView : ContentPage
    {
        public CommitmentStatusUpdateViewModel ViewModel;

        public CommitmentStatusUpdateView(CommitmentStatusUpdateViewModel vm)
        {
            InitializeComponent();
            // The binding source and the field start as the same instance.
            BindingContext = ViewModel = vm;
        }
    }
}
