/*
 * Backs a session-feedback screen that lists the exercises of the user's current training level so
 * that the user can tick them. Init must be called with the sub-state machine before NextCommand
 * is used, because the command fires NextState on it. Init also builds the list from
 * DataService.Me and skips exercises with blank display names. Each tap replaces the whole list
 * with copies in which the tapped item is toggled, and the Next button reads Skip until something
 * is ticked. When the training feedback machine reports its done state, the next state is fired on
 * the PDEFStateMachine resolved through AutoFacResolver.
 */
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.SessionFeedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RenneDex.ViewModels.SessionFeedback
{
    public class ExerciseFeedbackViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Null before Init runs, and whenever the user, the training level or its exercise list is
        /// missing; HasItemSelected treats null as nothing selected.
        /// </summary>
        private IList<TrainingFeedbackListItem> _itemList;
        private bool _executing;
        private ICommand _nextCommand;

        /// <summary>
        /// Supplied by Init; NextCommand fires on it.
        /// </summary>
        private Appccelerate.StateMachine.IAsyncStateMachine<IComparable, IComparable> _subMachineStates;

        private TrainingFeedbackStateMachine _feedbackStateMachine;

        public string InstructionsText
        {
            get
            {
                // Puts the text for the physical subjective answer into the localized instruction
                // format.
                string exerciseType = SessionFeedbackData.FeedbackAnswerString(SessionFeedbackData.SessionFeedback.PhysicalSubjective);
                return string.Format(Strings.AppResources.ExerciseFeedback_SelectItems, exerciseType);
            }
        }

        public IList<TrainingFeedbackListItem> ItemList
        {
            get
            {
                return _itemList;
            }
            set
            {
                Set(ref _itemList, value);
            }
        }

        public string NextButtonText
        {
            get
            {
                return HasItemSelected() ? Strings.AppResources.ExerciseFeedback_Next : Strings.AppResources.ExerciseFeedback_Skip;
            }
        }

        /// <summary>
        /// The setter re-queries NextCommand, so the command is disabled while a transition runs.
        /// </summary>
        private bool Executing
        {
            get => _executing;
            set
            {
                _executing = value;
                (NextCommand as Xamarin.Forms.Command)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Created on first read; it is disabled while Executing is true, so further taps during a
        /// transition are ignored.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new Xamarin.Forms.Command(async () =>
                    {
                        Executing = true;
                        await _subMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                        Executing = false;
                    }, () => !Executing);
                }

                return _nextCommand;
            }
        }

        /// <summary>
        /// Moves the outer PDEFStateMachine on once the feedback machine has finished.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs args)
        {
            await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// With a null machine the constructor returns early, and no done handler is attached.
        /// </summary>
        public ExerciseFeedbackViewModel(TrainingFeedbackStateMachine feedbackStateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            if (feedbackStateMachine == null)
            {
                return;
            }

            _feedbackStateMachine = feedbackStateMachine;
            _feedbackStateMachine.OnDoneState += StateMachine_OnDoneState;
        }

        public void Init(Appccelerate.StateMachine.IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            _subMachineStates = subMachineStates;
            ItemList = DataService.Me?.RtTrainingLevel?.Exercises?
                .Where(e => !string.IsNullOrWhiteSpace(e.DisplayName))
                .Select(e => new TrainingFeedbackListItem { ItemTitle = e.DisplayName })
                .ToList();
        }

        public void OnItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            List<TrainingFeedbackListItem> items = new List<TrainingFeedbackListItem>();
            // Items are structs, so each one is copied, with only the tapped index flipped; e.g.
            // tapping index 1 of [off, on, off] gives [off, off, off]. The new list is then
            // assigned through ItemList.
            for (int i = 0; i < ItemList.Count; ++i)
            {
                TrainingFeedbackListItem existingItem = ItemList[i];
                var newItem = new TrainingFeedbackListItem
                {
                    IsSelected = i == e.ItemIndex ? !existingItem.IsSelected : existingItem.IsSelected,
                    ItemTitle = existingItem.ItemTitle
                };

                items.Add(newItem);
            }

            ItemList = items;
            // NextButtonText is computed from the list, so its change has to be announced by hand.
            NotifyPropertyChanged(nameof(NextButtonText));
        }

        private bool HasItemSelected()
        {
            if (ItemList == null)
            {
                return false;
            }

            return ItemList.Any(i => i.IsSelected);
        }

        /// <summary>
        /// Detaches the done handler, which was attached only when the constructor received a
        /// machine.
        /// </summary>
        public void Dispose()
        {
            if (_feedbackStateMachine != null)
            {
                _feedbackStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }

        /// <summary>
        /// Value type: reading an entry from the list yields a copy, so changing an entry means
        /// replacing it in the list.
        /// </summary>
        public struct TrainingFeedbackListItem
        {
            public string ItemTitle;
            public bool IsSelected;
        }
    }
}
