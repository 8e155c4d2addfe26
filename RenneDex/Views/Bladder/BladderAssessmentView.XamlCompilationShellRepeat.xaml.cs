using RenneDex.ViewModels;
using RenneDex.ViewModels.Bladder;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BladderAssessmentView : ContentPage
    {
    }
}
