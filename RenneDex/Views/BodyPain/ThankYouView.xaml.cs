/*
 * Shows the pain points the user selected as a list, together with a logo and resource texts, and
 * moves the guided flow on when the button is pressed. SetList builds the list markup into a
 * field, and OnAppearing reads that field, so SetList must run before the page appears or the
 * field is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markdig;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Services;
using RenneDex.Strings;

namespace RenneDex.Views.BodyPain
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThankYouView : ContentPage
    {
        #region fields

        private string _bullettedList;

        #endregion

        public ThankYouView()
        {
            InitializeComponent();
        }

        public void SetList(Dictionary<string, bool> painPoints)
        {
            _bullettedList = "<ul>";


            // Only entries whose value is true are listed, so an empty or all-false dictionary
            // gives an empty list.
            foreach (KeyValuePair<string, bool> point in painPoints.Where(x=>x.Value))
            {
                _bullettedList += $"<li>&nbsp;&nbsp;{point.Key}</li>";

            }
            _bullettedList += "</ul>";

        }
        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.branelin-logo-moss.svg", Color.Blue);

            var pipeline = new MarkdownPipelineBuilder()
                  .UsePreciseSourceLocation()
                  .UseEmphasisExtras()
                  .Build();


            TopText.Text = AppResources.PainPicker_ThankYouTopText;

            // This runs on every appearance, so a list set again while the page is hidden shows
            // the next time it appears.
            BullettedList.Text = Markdown.ToHtml(_bullettedList, pipeline);

            BottomText.Text = AppResources.PainPicker_ThankYouBottomText;
            base.OnAppearing();

            TheScrollView.ForceUpdate(0d);
        }

        private void NextButton_OnClicked(object sender, EventArgs e)
        {
            // Fires NextState on the shared state machine resolved from the container.
            AutoFacResolver.Resolve<StateMachine.PDEFStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        }
    }
}
