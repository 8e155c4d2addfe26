/*
 * Builds the three-step progress list for the introduction screen and sends the Next tap to one of
 * two intro state machine events. Initialize chooses the active step from whether the intro video
 * was already viewed, and it records that choice in two private flags. NextStep reads the same
 * flags, so Initialize has to run before Next is tapped; before that, both flags are false and
 * Next fires nothing. Loading wraps both methods and disables NextCommand while it is true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BuiltIn;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Onboarding
{
	public class IntroToBranelinViewModel : ViewModel
	{
        private bool _loading;
        private readonly IntroToBranelinStateMachine _introToBranelinStateMachine;
        private readonly IDataCache _dataCache;
        public ICommand NextCommand { get; }

        private string _introToBranelinTitle;
        public string IntroToBranelinTitle
        {
            get => _introToBranelinTitle;
            set => Set(ref _introToBranelinTitle, value);
        }

        private string _introToBranelinStart;
        public string IntroToBranelinStart
        {
            get => _introToBranelinStart;
            set => Set(ref _introToBranelinStart, value);
        }

        /// <summary>
        /// After Initialize exactly one of these two flags is true; until then both are false.
        /// </summary>
        private bool _howItWorksActive;
        private bool _practiceRoundActive;

        private IReadOnlyList<ProgressItem<ProgressDetailItem>> _progressItems;
        public IReadOnlyList<ProgressItem<ProgressDetailItem>> ProgressItems
        {
            get => _progressItems;
            set => Set(ref _progressItems, value);
        }

        /// <summary>
        /// This is a private property because only this class toggles it; each set also refreshes
        /// whether NextCommand can execute.
        /// </summary>
        private bool Loading
        {
            get => _loading;
            set
            {
                Set(ref _loading, value);
                UpdateCanExecute();
            }
        }

        public IntroToBranelinViewModel(IntroToBranelinStateMachine introToBranelinStateMachine, IDataCache dataCache)
        {
            _introToBranelinStateMachine = introToBranelinStateMachine;
            _dataCache = dataCache;

            // NextCommand is created here before Loading is ever assigned, because the Loading
            // setter casts NextCommand and would fail on null.
            NextCommand = new AsyncCommand(NextStep, _ => !Loading);
        }

        public void Initialize()
        {
            // Initialize is synchronous, so Loading goes true and back to false within one call;
            // the finally still clears it if a resource lookup throws.
            Loading = true;

            try
            {
                IntroToBranelinTitle = AppResources.IntroToBranelin_Title;
                IntroToBranelinStart = AppResources.IntroToBranelin_Start;

                // Example: with IntroVideoViewed true, the steps read balance assessment Previous,
                // how it works Upcoming and practice round Active. With it false, they read
                // Previous, Active and Unselected.
                if (_dataCache.IntroVideoViewed)
                {
                    _howItWorksActive = false;
                    _practiceRoundActive = true;
                }
                else
                {
                    _howItWorksActive = true;
                    _practiceRoundActive = false;
                }

                // The whole list is replaced instead of being edited in place, and the first step
                // is always shown as already done.
                ProgressItems = new List<ProgressItem<ProgressDetailItem>>
                {
                    new ProgressItem<ProgressDetailItem>
                    {
                        Item = new ProgressDetailItem
                        {
                            Header = AppResources.IntroToBranelin_BalanceAssessment_Title,
                            Body = AppResources.IntroToBranelin_BalanceAssessment_Subheader
                        },
                        State = Progress.Previous
                    },
                    new ProgressItem<ProgressDetailItem>
                    {
                        Item = new ProgressDetailItem
                        {
                            Header = AppResources.IntroToBranelin_HowItWorks_Title,
                            Body = AppResources.IntroToBranelin_HowItWorks_Subheader
                        },
                        State = _howItWorksActive ? Progress.Active : Progress.Upcoming
                    },
                    new ProgressItem<ProgressDetailItem>
                    {
                        Item = new ProgressDetailItem
                        {
                            Header = AppResources.IntroToBranelin_PracticeRound_Title,
                            Body = AppResources.IntroToBranelin_PracticeRound_Subheader
                        },
                        State = _practiceRoundActive ? Progress.Active : Progress.Unselected
                    }
                };
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// The direct cast relies on NextCommand always being the AsyncCommand built in the
        /// constructor.
        /// </summary>
        private void UpdateCanExecute() => ((AsyncCommand) NextCommand).ChangeCanExecute();

        private async Task NextStep()
        {
            Loading = true;

            try
            {
                // How it works is checked first, though Initialize never sets both flags true.
                if (_howItWorksActive)
                    await _introToBranelinStateMachine.SubMachineStates
                        .Fire(IntroToBranelinStateMachine.IntroToBranelinStateEvent.HowItWorksText);

                else if (_practiceRoundActive)
                    await _introToBranelinStateMachine.SubMachineStates.Fire(IntroToBranelinStateMachine.IntroToBranelinStateEvent
                        .PracticeRound);
            }
            finally
            {
                // Loading is cleared in finally so the Next button is enabled again even if firing
                // the event throws.
                Loading = false;
            }
        }
    }
}
