using RenneDex.ViewModels.Bladder;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/Bladder/BladderAssessmentView.xaml")]
    public partial class BladderAssessmentView : ContentPage
    {
    }
}
