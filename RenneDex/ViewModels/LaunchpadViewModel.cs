/*
 * Drives the launchpad screen where the user chooses between the Balance and Bladder programs.
 * Init fills the welcome text and titles from AppResources. It then asks BranelinCloudAPI for each
 * program's launch info to choose button labels and to decide whether the Bladder tile is locked,
 * enabled or marked new; the Bladder info is also stored on the shared IDataCache. Each launch
 * command records the chosen program in IDataCache.CurrentProgram, fires the matching event on the
 * launchpad sub-machine, logs an app_link_tapped event and keeps the screen on. Until Init has
 * run, the bound text properties hold only their initial values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Enums;
using System;
using System.Runtime.CompilerServices;

namespace RenneDex.ViewModels
{
    public class LaunchpadViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;

        private readonly BranelinCloudAPI _branelinCloudApi;

        private string _usernameText;
        private string _balanceTitle;
        private string _balanceMessage;
        private string _bladderTitle;
        private string _bladderMessage;
        private bool _bladderEnabled;
        private bool _bladderLocked;
        private bool _bladderNew;
        private LocalizedTextComponent _bladderLockedComponent;

        public string UsernameText
        {
            get => _usernameText;
            set => Set(ref _usernameText, value);
        }

        public string BalanceTitle
        {
            get => _balanceTitle;
            set => Set(ref _balanceTitle, value);
        }

        public string BalanceMessage
        {
            get => _balanceMessage;
            set => Set(ref _balanceMessage, value);
        }

        public string BladderTitle
        {
            get => _bladderTitle;
            set => Set(ref _bladderTitle, value);
        }

        public string BladderMessage
        {
            get => _bladderMessage;
            set => Set(ref _bladderMessage, value);
        }

        /// <summary>
        /// Both button labels start as Get Started, so they still show a label when Init has not
        /// run or the launch info call returns nothing.
        /// </summary>
        private string _bladderButtonText = AppResources.BranelinButton_GetStarted;
        public string BladderButtonText
        {
            get => _bladderButtonText;
            set => Set(ref _bladderButtonText, value);
        }

        private string _balanceButtonText = AppResources.BranelinButton_GetStarted;
        public string BalanceButtonText
        {
            get => _balanceButtonText;
            set => Set(ref _balanceButtonText, value);
        }

        public bool BladderEnabled
        {
            get => _bladderEnabled;
            set => Set(ref _bladderEnabled, value);
        }

        public bool BladderLocked
        {
            get => _bladderLocked;
            set => Set(ref _bladderLocked, value);
        }

        public LocalizedTextComponent BladderLockedComponent
        {
            get => _bladderLockedComponent;
            set => Set(ref _bladderLockedComponent, value);
        }

        public bool BladderNew
        {
            get => _bladderNew;
            set => Set(ref _bladderNew, value);
        }

        public ICommand LaunchBalanceCommand { get; }

        public ICommand LaunchBladderCommand { get; }

        public LaunchpadViewModel(
            LaunchpadStateMachine launchpadStateMachine,
            IDataCache dataCache,
            IEventService eventService,
            BranelinCloudAPI branelinCloudApi,
            IPopupService popupService)
        {
            _dataCache = dataCache;
            _branelinCloudApi = branelinCloudApi;

            // Balance first refreshes the user profile through HttpServiceUtils.GetMe behind an
            // opaque activity popup, and hides the popup only after GetMe completes.
            LaunchBalanceCommand = new AsyncCommand(async () =>
            {
                await popupService.ShowActivityPopup(
                    opaqueBackground: true);
                await HttpServiceUtils.GetMe(
                    _dataCache.Token);
                await popupService.HideActivityPopup();

                // CurrentProgram is set before Fire so the cache already holds the chosen program
                // when the transition runs.
                _dataCache.CurrentProgram = BranelinProgram.Balance;

                await launchpadStateMachine.SubMachineStates.Fire(
                    LaunchpadStateMachine.LaunchpadStateEvents.Balance);

                // The event properties are fixed strings; only the label value differs between the
                // two launch commands.
                eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
                {
                    { "screen", "launchpad" },
                    { "type", "button" },
                    { "purpose", "select program" },
                    { "label", "balance program" },
                });

                // Set last, after the transition and the tracking call; this class never sets it
                // back to false.
                DeviceDisplay.KeepScreenOn = true;
            });

            // Unlike Balance, Bladder switches programs without refreshing the profile or showing
            // a popup.
            LaunchBladderCommand = new AsyncCommand(async () =>
            {
                _dataCache.CurrentProgram = BranelinProgram.Bladder;

                await launchpadStateMachine.SubMachineStates.Fire(
                    LaunchpadStateMachine.LaunchpadStateEvents.Bladder);

                eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
                {
                    { "screen", "launchpad" },
                    { "type", "button" },
                    { "purpose", "select program" },
                    { "label", "bladder program" },
                });

                DeviceDisplay.KeepScreenOn = true;
            });
        }

        public async Task Init()
        {
            // A missing profile or first name becomes an empty string, so the welcome template
            // still formats; InvariantCulture only governs how the argument is formatted, not
            // which translated template AppResources returns.
            UsernameText = string.Format(
                CultureInfo.InvariantCulture,
                AppResources.Launchpad_Welcome,
                _dataCache.Me?.FirstName ?? string.Empty);

            // Read in static data
            BalanceTitle = AppResources.Launchpad_BalanceTitle;
            BalanceMessage = AppResources.Launchpad_BalanceMessage;

            BladderTitle = AppResources.Launchpad_BladderTitle;
            BladderMessage = AppResources.Launchpad_BladderMessage;
            // The feature flag sets the starting enabled state, and BladderLocked is reset so a
            // repeated Init clears an earlier lock before the new info is read.
            BladderEnabled = FeatureFlagsStore.IsBladderEnabled;
            BladderLocked = false;

            // Read in dynamic data
            var balanceInfo = await _branelinCloudApi.GetBalanceLaunchInfoAsync(
                _dataCache.Token);
            // If the call returns its default value, the balance button keeps its current text.
            if (balanceInfo != default)
            {
                BalanceButtonText = balanceInfo.IsStarted
                    ? AppResources.Continue
                    : AppResources.BranelinButton_GetStarted;
            }

            // Bladder info is fetched only when the flag enabled the tile; otherwise the cached
            // BladderLaunchInfo is left unchanged.
            if (BladderEnabled)
            {
                _dataCache.BladderLaunchInfo = await _branelinCloudApi.GetBladderLaunchInfoAsync(
                    _dataCache.Token);

                if (_dataCache.BladderLaunchInfo is not null)
                {
                    // A positive LockedCount overrides the feature flag: the tile is disabled, not
                    // marked new, and shows a lock message. For example, LockedCount 1 uses the
                    // singular resource and 3 uses the plural resource with 3 formatted in.
                    if (_dataCache.BladderLaunchInfo.LockedCount > 0 )
                    {
                        BladderLocked = true;
                        BladderEnabled = false;
                        BladderNew = false;
                        BladderLockedComponent = new LocalizedTextComponent
                        {
                            Text = string.Format(
                                CultureInfo.InvariantCulture,
                                (_dataCache.BladderLaunchInfo.LockedCount == 1) ?
                                AppResources.Bladder_Program_Locked : AppResources.Bladder_Program_Locked_Plural,
                                _dataCache.BladderLaunchInfo.LockedCount),
                        };
                    }
                    else
                    {
                        // IsFeatured marks the tile as new only when nothing is locked.
                        BladderNew = _dataCache.BladderLaunchInfo.IsFeatured;
                    }
                    // The button label follows IsStarted even when the tile is locked.
                    BladderButtonText = _dataCache.BladderLaunchInfo.IsStarted
                            ? AppResources.Continue
                            : AppResources.BranelinButton_GetStarted;
                }
            }
        }
    }
}
