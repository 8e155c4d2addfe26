/*
 * Builds the compiled XAML view, passes its view model to the base class and binds the view to it.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomHydrationUrineCheckView
    {
        #region Constructors

        public CustomHydrationUrineCheckView(CustomHydrationUrineCheckViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Set after InitializeComponent so the loaded XAML bindings resolve against this view
            // model.
            BindingContext = vm;
        }

        #endregion
    }
}
