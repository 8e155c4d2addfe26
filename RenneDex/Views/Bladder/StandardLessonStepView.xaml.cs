/*
 * Builds a lesson step view: after the XAML loads, the view model becomes the content's binding
 * context, and an SVG is drawn into the image control when the step has one.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RenneDex.Views.Bladder
{
    public partial class StandardLessonStepView : BaseStepView
    {
        public StandardLessonStepViewModel ViewModel { get; }

        public StandardLessonStepView(StandardLessonStepViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            Content.BindingContext = ViewModel = viewModel;

            if (ViewModel.HasImage) {
                // Renders the view model's SVG data in black; steps without an image leave the
                // control unloaded.
                Services.SVGServices.LoadImage(StepImageSvgControl, ViewModel.SvgDataString, Color.Black);
            }
        }
    }
}
