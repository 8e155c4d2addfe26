/*
 * Code-behind for a page whose labels and button come from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleHintView : ContentPage
    {
        public SimpleHintView()
        {
            // Named controls such as OkButton stay null until this loads the XAML.
            InitializeComponent();
        }
    }
}
