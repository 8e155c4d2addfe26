using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyReminderView : ContentPage
    {
        public DailyReminderView()
        {
            InitializeComponent ();
        }
    }
}
