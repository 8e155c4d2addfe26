/*
 * Code-behind for a compiled XAML step screen: it loads the layout, then binds it to the view
 * model that supplies the heading, body, warning and button state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Services;
using RenneDex.Controls;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StandardChallengeStepView : BaseStepView
    {
        public StandardChallengeStepView(ViewModels.Bladder.StandardChallengeStepViewModel viewModel)
            : base(viewModel)
        {
            this.InitializeComponent();
            // The XAML bindings are typed to StandardChallengeStepViewModel, so the binding
            // context must be this view model.
            BindingContext = viewModel;


		}
    }
}
