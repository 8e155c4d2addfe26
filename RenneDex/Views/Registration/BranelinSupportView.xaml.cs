/*
 * Binds a supplied view model to the page, loads an SVG into the SVGImage element in black each
 * time the page appears, and passes a company name to the view model through Initialize.
 */
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RenneDex.Views.Registration
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class BranelinSupportView : ContentPage
    {
        readonly BranelinSupportViewModel viewModel;
        readonly DataAccess.Services.IDataCache _dataCache;

        public BranelinSupportView (BranelinSupportViewModel vm, DataAccess.Services.IDataCache dataCache)
        {
            _dataCache = dataCache;

            InitializeComponent ();

            // With a null vm, the page keeps no view model and sets no binding context.
            if (vm != null)
            {
                viewModel = vm;

                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing ()
        {
            // Runs on every appearance, before base.OnAppearing.
            Services.SVGServices.LoadImageFromFile (SVGImage, "RenneDex.Graphics.oopsBranelinSupport.svg", Color.Black);
            base.OnAppearing ();
        }

        public void Initialize (string companyName)
        {
            // Depends on the view model given to the constructor.
            viewModel.Initialize (companyName);
        }
    }
}
