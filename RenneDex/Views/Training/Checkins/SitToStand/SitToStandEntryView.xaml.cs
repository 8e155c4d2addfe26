/*
 * Handles entry of a sit-to-stand result by binding the page to the given view model and focusing
 * the Results entry soon after the page appears. It keeps the view model's ExecuteNext flag in
 * step with whether the entry holds text, and focusing the entry hides the view model's error
 * message.
 */
using System;
using System.Threading.Tasks;
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels.Training.SitToStand;
using Xamarin.Forms;

namespace RenneDex.Views.Training.Checkins.SitToStand
{
    public partial class SitToStandEntryView : ContentPage
    {
        private readonly SitToStandViewModel viewModel;

        public SitToStandEntryView(SitToStandViewModel vm)
        {
            InitializeComponent();
            // With a null view model, the page gets no binding context and the flag updates below
            // are skipped.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
            Results.Effects.Add(Effect.Resolve("Effects.KeyboardEntryEffect"));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // ConfigureAwait(true) resumes on the UI thread, so Focus runs there 250 ms after
            // appearing.
            await Task.Delay(250).ConfigureAwait(true);
            Results.Focus();
            if (viewModel != null)
            {
                // Set true here even if the entry is empty; the next text change corrects it.
                viewModel.ExecuteNext = true;
            }
            SVGServices.LoadImageFromFile(Warning, "RenneDex.Graphics.warning.svg", Color.Red);
        }

        void Results_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (sender is Entry resultEntry)
            {
                if (viewModel != null)
                {
                    // Null text makes the lifted comparison false, so null and empty text both
                    // clear ExecuteNext.
                    if (resultEntry.Text?.Length > 0)
                    {
                        viewModel.ExecuteNext = true;
                    }
                    else
                    {
                        viewModel.ExecuteNext = false;
                    }
                }
            }
        }
        void Results_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            viewModel.HideErrorMsg();
        }
    }
}
