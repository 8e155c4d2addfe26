using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriviaView : ContentPage
    {
    }
}
