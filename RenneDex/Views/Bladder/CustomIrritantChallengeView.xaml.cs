/*
 * Step page that passes its view model to BaseStepView, loads its compiled XAML layout, then binds
 * its controls to that same view model.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomIrritantChallengeView : BaseStepView
    {
        public CustomIrritantChallengeView(CustomIrritantChallengeViewModel vm) : base(vm)
        {
            InitializeComponent();

			BindingContext = vm;
		}
    }
}
