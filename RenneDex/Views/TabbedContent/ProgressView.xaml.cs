/*
 * Resolves the view model from the container, binds it to the inner content, tints two SVG icons
 * with a theme colour, and then queues the view model's chart setup on the main thread.
 */
using DevExpress.XamarinForms.Charts;
using RenneDex.Services;
using RenneDex.ViewModels.TabbedContent;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressView : ContentView
    {
        public ProgressView()
        {
            InitializeComponent();
            ProgressViewModel viewModel = AutoFacResolver.Resolve<ProgressViewModel>();
            // Only the inner content gets the view model; the view's own binding context is left
            // unset.
            Content.BindingContext = viewModel;
            try
            {
                SVGServices.LoadImageFromFile(InfoIcon, "RenneDex.Graphics.Icon_Info.svg", (Color) Application.Current.Resources["branelin_green_7"]);
                SVGServices.LoadImageFromFile(EmptyIcon, "RenneDex.Graphics.no-data.svg", (Color) Application.Current.Resources["branelin_green_7"]);
            }
            catch
            {
                // The page should still load even if the image doesn't.
            }
            // The async Init runs later from the main-thread queue. It receives the Y axis and the
            // "StripStyle" resource, which is null if that resource is not a StripStyle.
            Device.BeginInvokeOnMainThread(async () => await viewModel.Init(AxisY, Resources["StripStyle"] as StripStyle));
        }
    }
}
