/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.NewInstall
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyReminderView : ContentPage
    {

		#region  Declaration and Initialization

        #endregion

        #region Construction and Destruction

        public DailyReminderView()
        {
            // Builds the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
