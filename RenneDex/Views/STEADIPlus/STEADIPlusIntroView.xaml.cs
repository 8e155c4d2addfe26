/*
 * Resolves a STEADIPlusViewModel from the container, gives it this page's svg element, then makes
 * it the page's binding context.
 */
using RenneDex.DataAccess.Services;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.STEADIPlus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class STEADIPlusIntroView : ContentPage
    {
        public STEADIPlusIntroView()
        {
            InitializeComponent();
            var vm = AutoFacResolver.Resolve<STEADIPlusViewModel>();
            // Must follow InitializeComponent, which creates the named svg element; assigning
            // before it would pass null.
            vm.SVGControl = svg;
            BindingContext = vm;
        }
    }
}
