/*
 * Abstract base for step views that keeps the view model a subclass passes in as a read-only
 * property.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;

namespace RenneDex.Views.Bladder
{
    public abstract class BaseStepView : ContentView
    {
        public BaseStepViewModel BaseViewModel { get; }

        protected BaseStepView(BaseStepViewModel viewModel)
        {
            BaseViewModel = viewModel;
        }
    }
}
