/*
 * Code-behind for a page with four touch-handled frames. The constructor hands the page's SVG
 * control and four named elements to a SimonViewModel and makes that model the binding context.
 * Each touch handler highlights its frame while the touch starts. When the touch completes, the
 * handler resets the frame to white, runs the matching button command, and re-binds the frame's
 * background to the model. The handlers rely on the model stored by the constructor.
 */
using Xamarin.CommunityToolkit.Effects;

namespace RenneDex.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using ViewModels;

    /// <summary>
    /// Build using a Content Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimonView : ContentPage
    {
        /// <summary>
        /// Assigned only in the constructor, and only when a non-null model is passed.
        /// </summary>
        private readonly SimonViewModel viewModel;

        public SimonView(SimonViewModel vm)
        {
            // This creates the named XAML elements, so it must run before they are handed to the
            // model.
            this.InitializeComponent();

            // With a null model, no controls are handed over and no binding context is set.
            if (vm != null)
            {
                this.viewModel = vm;
                this.viewModel.SvgControl = this.ExerciseSVG;
                this.viewModel.Simon1 = this.Simon1;
                this.viewModel.Simon2 = this.Simon2;
                this.viewModel.Simon3 = this.Simon3;
                this.viewModel.Simon4 = this.Simon4;
                // The binding context is set last, after the model already holds its controls.
                this.BindingContext = this.viewModel;
            }
        }

        private void Simon1_OnTappedEvent(object sender, TouchInteractionStatusChangedEventArgs e)
        {
            // Only the Started and Completed statuses change the frame.
            if (e.TouchInteractionStatus == TouchInteractionStatus.Started)
            {
                this.Frame1.BackgroundColor = (Color)App.Current.Resources["branelin_blue"];
            }
            else if (e.TouchInteractionStatus == TouchInteractionStatus.Completed)
            {
                // Assigning BackgroundColor directly replaces any binding on that property.
                // SetBinding below re-attaches Frame1Color after the command runs, so the model
                // controls the color again.
                this.Frame1.BackgroundColor = Color.White;
                this.viewModel.Button1Command.Execute(null);
                // BackgroundColorProperty is the inherited VisualElement property, the same one
                // the frame uses.
                this.Frame1.SetBinding(BackgroundColorProperty, "Frame1Color");
            }
        }
       
        /// <summary>
        /// Same pattern as the first handler, using Frame2, Button2Command and Frame2Color.
        /// </summary>
        private void Simon2_OnTappedEvent(object sender, TouchInteractionStatusChangedEventArgs e)
        {
            if (e.TouchInteractionStatus == TouchInteractionStatus.Started)
            {
                this.Frame2.BackgroundColor = (Color)App.Current.Resources["branelin_blue"];
            }
            else if (e.TouchInteractionStatus == TouchInteractionStatus.Completed)
            {
                this.Frame2.BackgroundColor = Color.White;
                this.viewModel.Button2Command.Execute(null);
                this.Frame2.SetBinding(BackgroundColorProperty, "Frame2Color");
            }
        }

        /// <summary>
        /// Same pattern, using Frame3, Button3Command and Frame3Color.
        /// </summary>
        private void Simon3_OnTappedEvent(object sender, TouchInteractionStatusChangedEventArgs e)
        {
            if (e.TouchInteractionStatus == TouchInteractionStatus.Started)
            {
                this.Frame3.BackgroundColor = (Color)App.Current.Resources["branelin_blue"];
            }
            else if (e.TouchInteractionStatus == TouchInteractionStatus.Completed)
            {
                this.Frame3.BackgroundColor = Color.White;
                this.viewModel.Button3Command.Execute(null);
                this.Frame3.SetBinding(BackgroundColorProperty, "Frame3Color");
            }
        }
      
        /// <summary>
        /// Same pattern, using Frame4, Button4Command and Frame4Color.
        /// </summary>
        private void Simon4_OnTappedEvent(object sender, TouchInteractionStatusChangedEventArgs e)
        {
            if (e.TouchInteractionStatus == TouchInteractionStatus.Started)
            {
                this.Frame4.BackgroundColor = (Color)App.Current.Resources["branelin_blue"];
            }
            else if (e.TouchInteractionStatus == TouchInteractionStatus.Completed)
            {
                this.Frame4.BackgroundColor = Color.White;
                this.viewModel.Button4Command.Execute(null);
                this.Frame4.SetBinding(BackgroundColorProperty, "Frame4Color");
            }
        }
    }
}
