/*
 * Builds the content of a bladder "how it works" screen. Init fetches user settings, sets the
 * animation resource from the anatomical preference, and appends eight styled paragraphs to
 * TextComponents in display order, two of them chosen by that preference. Back restarts the
 * bladder home screen state machine.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.Models;
using RenneDex.Services;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using Xamarin.Forms;
using static RenneDex.Services.BranelinCloudAPI;

namespace RenneDex.ViewModels.Bladder
{
    public class HowItWorksViewModel : ViewModel
    {
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        
        /// <summary>
        /// Its order is the display order; Init only appends to it.
        /// </summary>
        public ObservableCollection<LocalizedTextComponent> TextComponents { get; } = new ObservableCollection<LocalizedTextComponent>();

        public HowItWorksViewModel(BranelinCloudAPI cloudApi, IDataCache dataCache)
        {
            _cloudApi = cloudApi;
            _dataCache = dataCache;
        }

        public async Task Init()
        {
            var userSettings = await _cloudApi.GetUserSettings(_dataCache.Token);
            // This is null when the settings call returns null; null or any value other than Male
            // selects the female animation and texts.
            var gender = userSettings?.BladderAnatomicalPreference;
            AnatomyAnimation = gender == Gender.Male
                ? "Graphics.pelvic_floor_male.json"
                : "Graphics.pelvic_floor_female.json";

            // Nothing is cleared first, so a second call to Init adds all eight paragraphs again
            // after the first set.
            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.SubHeader,
                Text = AppResources.Bladder_HowItWorks_H1,
            });

            // Only this paragraph and the B2 highlight change with the preference; the headers, B3
            // and the tip are shared.
            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.Body,
                Text = gender == Gender.Male ? AppResources.Bladder_HowItWorks_B1_Male : AppResources.Bladder_HowItWorks_B1_Female,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.SubHeader,
                Text = AppResources.Bladder_HowItWorks_H2,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.BodyLarge,
                Text = AppResources.Bladder_HowItWorks_H2a,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.BodyHighlight,
                Text = gender == Gender.Male ? AppResources.Bladder_HowItWorks_B2_Male : AppResources.Bladder_HowItWorks_B2_Female,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.SubHeader,
                Text = AppResources.Bladder_HowItWorks_H3,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.BodyHighlightDark,
                Text = AppResources.Bladder_HowItWorks_B3,
            });

            TextComponents.Add(new LocalizedTextComponent()
            {
                Style = ParagraphStyle.Tip,
                Text = AppResources.Bladder_HowItWorks_Tip,
            });
        }

        private string _anatomyAnimation;
        public string AnatomyAnimation
        {
            get => _anatomyAnimation;
            set => Set(ref _anatomyAnimation, value);
        }

        /// <summary>
        /// Resolves the machine from the container on every press and starts it with null
        /// arguments.
        /// </summary>
        public override void OnBackClicked(object sender, EventArgs e)
        {
            var sm = AutoFacResolver.Resolve<BladderHomeScreenStateMachine>();
            sm.StartMachine(null, null);
        }
    }
}
