namespace RenneDex.Views.Bladder
{
    using RenneDex.DataAccess.Enums;
    using RenneDex.Services;
    using RenneDex.ViewModels;
    using RenneDex.ViewModels.Bladder;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BladderAssessmentView : ContentPage
    {
    }
}
