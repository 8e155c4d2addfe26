/*
 * Page that resolves a CheckinViewModel, hands it an SVG resource name and the page's SVG control,
 * then binds it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.ViewModels;

namespace RenneDex.Views.Checkins
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckinIntroView : ContentPage
    {
        public CheckinIntroView()
        {
            // Must run first: it creates the XAML-named svg field, which would be null if passed
            // to the view model before this call.
            InitializeComponent();

            var vm = AutoFacResolver.Resolve<CheckinViewModel>();
            vm.FileToLoad = "RenneDex.Graphics.TrendLine2020.svg";
            vm.SVGControl = svg;

            this.BindingContext = vm;
        }    
    }
}
