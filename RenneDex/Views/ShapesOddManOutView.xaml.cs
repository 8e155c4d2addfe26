/*
 * Hands the page's SVG exercise control and four tappable shapes to the given view model, and
 * sends each shape's completed touch to the matching numbered command. The view model gets direct
 * references to these controls and also serves as the binding context.
 */
using RenneDex.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShapesOddManOutView : ContentPage
    {
        private readonly ShapesOddManOutViewModel viewModel;

        public ShapesOddManOutView(ShapesOddManOutViewModel vm)
        {
            // This must run first because it creates ExerciseSVG and Shape1 to Shape4, which are
            // used below.
            InitializeComponent();
            if (vm != null)
            {
                viewModel = vm;
                viewModel.SvgControl = ExerciseSVG;
                viewModel.Shape1 = Shape1;
                viewModel.Shape2 = Shape2;
                viewModel.Shape3 = Shape3;
                viewModel.Shape4 = Shape4;
                BindingContext = viewModel;
            }

            // The tap handlers are attached whether or not a view model was passed in.
            Shape1.AssignOnTappedHandler(Shape1_OnTappedEvent);
            Shape2.AssignOnTappedHandler(Shape2_OnTappedEvent);
            Shape3.AssignOnTappedHandler(Shape3_OnTappedEvent);
            Shape4.AssignOnTappedHandler(Shape4_OnTappedEvent);
        }

        /// <summary>
        /// Each shape N runs the matching ButtonN command with a null parameter.
        /// </summary>
        private void Shape1_OnTappedEvent(object sender, TouchCompletedEventArgs e)
        {
            viewModel.Button1Command.Execute(null);
        }

        private void Shape2_OnTappedEvent(object sender, TouchCompletedEventArgs e)
        {
            viewModel.Button2Command.Execute(null);
        }

        private void Shape3_OnTappedEvent(object sender, TouchCompletedEventArgs e)
        {
            viewModel.Button3Command.Execute(null);
        }

        private void Shape4_OnTappedEvent(object sender, TouchCompletedEventArgs e)
        {
            viewModel.Button4Command.Execute(null);
        }
    }
}
