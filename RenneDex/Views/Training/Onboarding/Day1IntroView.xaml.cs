/*
 * Gives the view model this page's blurb control and a callback for toggling the app back arrow,
 * then binds to it, so the view model decides when the arrow shows and a press steps back one
 * blurb.
 */
using System;
using System.CodeDom.Compiler;
using RenneDex.ViewModels.Onboarding;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1IntroView : ContentPage
    {
        private readonly Day1IntroViewModel viewModel;

        public Day1IntroView(Day1IntroViewModel vm)
        {
            InitializeComponent();
            viewModel = vm;
            // Must follow InitializeComponent, which creates MyBlurbControl from the XAML.
            viewModel.BlurbControl = MyBlurbControl;
            viewModel.ShowBackArrow = ShowBackArrow;
            BindingContext = viewModel;
        }

        public void ShowBackArrow(bool show)
        {
            var app = AutoFacResolver.Resolve<App>();
            if (show)
            {
                // Hands BackArrowPressed to the app as this page's back handler.
                app.EnableBackButton(page: this, BackArrowPressed);
            }
            else
            {
                app.DisableBackButton(page: this);
            }
        }

        public void BackArrowPressed(object sender, EventArgs args)
        {
            viewModel?.PreviousBlurb();
        }
    }
}
