using RenneDex.ViewModels.Bladder;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace RenneDex.Views.Bladder
{
    [XamlFilePath("Views/Bladder/BladderAssessmentView.xaml")]
    public partial class BladderAssessmentView : ContentPage
    {
    }
}
