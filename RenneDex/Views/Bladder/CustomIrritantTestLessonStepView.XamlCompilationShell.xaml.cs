using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Extensions;
using static RenneDex.ViewModels.Bladder.CustomIrritantTestLessonStepViewModel;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomIrritantTestLessonStepView : BaseStepView
    {
    }
}
