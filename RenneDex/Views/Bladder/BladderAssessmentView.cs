using RenneDex.ViewModels.Bladder;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace RenneDex.Views.Bladder
{
    public partial class BladderAssessmentView : ContentPage
    {
    }
}
