/*
 * Hands the view model a routine, on appearing, that slides the whole page grid out to one side or
 * back in from the other.
 */
using System;
using System.Threading.Tasks;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.STEADIPlus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class STEADIPlusView
    {
        public STEADIPlusView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast throws unless the context is a STEADIPlusViewModel.
            if (BindingContext != null)
            {
                ((STEADIPlusViewModel)BindingContext).SlideAsync = SlideViewInOrOut;
            }
        }

        private async Task SlideViewInOrOut(bool fadeOut, bool rightToLeft)
        {
            var direction = rightToLeft ? -1 : 1;
            // Sliding out moves the grid 500 units over 250 ms; rightToLeft gives -500.
            if (fadeOut)
            {
                await MainGrid.TranslateTo(500 * direction, 0, 250, Easing.Linear).ConfigureAwait(true);
                return;
            }

            // Sliding in hides the grid, jumps it to the opposite side (+500 for rightToLeft),
            // shows it and eases back to 0.
            await MainGrid.FadeTo(0, 0).ConfigureAwait(true);
            await MainGrid.TranslateTo(500 * -direction, 0, 0, Easing.Linear).ConfigureAwait(true);
            await MainGrid.FadeTo(100, 0).ConfigureAwait(true);
            await MainGrid.TranslateTo(0, 0, 250, Easing.Linear).ConfigureAwait(true);
        }
    }
}
