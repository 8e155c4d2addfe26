/*
 * Shows a page bound to its view model when one is given, and keeps the Next button disabled until
 * AnimateText has slid the header in and paused.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Feedback;

namespace RenneDex.Views.Feedback
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThanksReviewView : ContentPage
    {
        readonly ThanksReviewViewModel viewModel;

        public ThanksReviewView(ThanksReviewViewModel vm)
        {
            InitializeComponent();

            // With a null view model, the binding context stays unset.
            if (vm != null)
            {
                this.viewModel = vm;
                this.BindingContext = this.viewModel;
            }

            NextButton.IsEnabled = false;
        }

        /// <summary>
        /// Callers cannot await this; the button unlocks about 2.5 seconds after the call (1.5 s
        /// slide plus 1 s pause).
        /// </summary>
        public async void AnimateText()
        {
            Header.TranslationX = -5000;
            Header.Opacity = 100;
            await Header.TranslateTo(0, 0, 1500, Easing.Linear);
            await Task.Delay(1000);
            NextButton.IsEnabled = true;
        }
    }
}
