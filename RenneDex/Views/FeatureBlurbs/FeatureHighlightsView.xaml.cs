/*
 * Shows a Xamarin.Forms page backed by the view model passed to its constructor. Each time the
 * page appears, it gives that view model the scroll view, the preview SVG and a callback that
 * toggles the App's back button, then awaits RefreshView.
 */
using RenneDex.Controls;
using RenneDex.ViewModels.FeatureBlurbs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.FeatureBlurbs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FeatureHighlightsView : ContentPage
	{
        readonly FeatureHighlightsViewModel _viewModel;

        public FeatureHighlightsView(FeatureHighlightsViewModel vm)
        {
            InitializeComponent();

            // The same instance serves as binding context and as the field OnAppearing uses.
            BindingContext = _viewModel = vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // set the background svg
            Services.SVGServices.LoadImageFromFile(BackgroundSvg, "RenneDex.Graphics.background.svg", Color.Blue);

            // set the scroll view
            _viewModel.ScrollView = MyScrollView;

            // clear touch actions on the preview
            PreviewSvg.ClearTouchActions(true);
            _viewModel.FeatureSvg = PreviewSvg;
            // These run before RefreshView is awaited, so they are set by the time it runs.
            _viewModel.ShowBackArrow = (show) => ShowBackArrow(show);
            // refresh view
            await _viewModel.RefreshView();
        }

        public void ShowBackArrow(bool show)
        {
            // The App is resolved from the container on every call rather than stored.
            App app = AutoFacResolver.Resolve<App>();
            if (show)
                app.EnableBackButton(this, _viewModel.OnBackClicked);
            else
                app.DisableBackButton(this);
        }
    }
}
