/*
 * Runs a two-press quiz step with seven mutually exclusive answers, where only "all of the above"
 * counts as correct. The first press of the continue command grades the answer, locks the choices
 * and awaits an optional callback. The second press finishes the step. IsAnswerSubmitted is the
 * state that separates the two presses. The command stays disabled until some answer is chosen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.ObjectModel.Internals;

namespace RenneDex.ViewModels.Bladder
{
	public class CustomIrritantTestLessonStepViewModel : BaseStepViewModel
	{
		private bool _isAnswerSubmitted;
		public bool IsAnswerSubmitted
		{
			get { return _isAnswerSubmitted; }
			set { Set(ref _isAnswerSubmitted, value); }
		}

		private bool _answerCorrect;
		public bool AnswerCorrect
		{
			get { return _answerCorrect; }
			set { Set(ref _answerCorrect, value); }
		}

		private bool _answerIncorrect;
		public bool AnswerIncorrect
		{
			get { return _answerIncorrect; }
			set { Set(ref _answerIncorrect, value); }
		}

		/// <summary>
		/// Starts true so the answers are usable at first; grading sets it false so the choice
		/// cannot change after the result is shown.
		/// </summary>
		private bool _radioButtonsEnabled = true;
		public bool RadioButtonsEnabled
		{
			get { return _radioButtonsEnabled; }
			set { Set(ref _radioButtonsEnabled, value); }
		}

		private bool _coffeeSelected;
		public bool CoffeeSelected
		{
			get { return _coffeeSelected; }
			set
			{
				Set(ref _coffeeSelected, value);

				// As in the other setters, only a true value clears the rest, so assigning false
				// to those properties ends the chain without further clearing.
				if (value)
				{
					TeaSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _teaSelected;
		public bool TeaSelected
		{
			get { return _teaSelected; }
			set
			{
				Set(ref _teaSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _alcoholSelected;
		public bool AlcoholSelected
		{
			get { return _alcoholSelected; }
			set
			{
				Set(ref _alcoholSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					TeaSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _sodaSelected;
		public bool SodaSelected
		{
			get { return _sodaSelected; }
			set
			{
				Set(ref _sodaSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					TeaSelected = false;
					AlcoholSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _carbonatedBeveragesSelected;
		public bool CarbonatedBeveragesSelected
		{
			get { return _carbonatedBeveragesSelected; }
			set
			{
				Set(ref _carbonatedBeveragesSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					TeaSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					ArtificialSweetenersSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _artificialSweetenersSelected;
		public bool ArtificialSweetenersSelected
		{
			get { return _artificialSweetenersSelected; }
			set
			{
				Set(ref _artificialSweetenersSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					TeaSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					AllOfTheAboveSelected = false;

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		private bool _allOfTheAboveSelected;
		public bool AllOfTheAboveSelected
		{
			get { return _allOfTheAboveSelected; }
			set
			{
				Set(ref _allOfTheAboveSelected, value);

				if (value)
				{
					CoffeeSelected = false;
					TeaSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;					

					(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
				}
			}
		}

		public ICommand ContinueCommand { get; }

		/// <summary>
		/// Optional hook awaited right after grading, letting the host react to the result before
		/// the user can press again.
		/// </summary>
		public Func<Task> AnswerSubmitted { get; set; }

		public CustomIrritantTestLessonStepViewModel()
		{
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, CanExecuteContinueCommand);
		}

		/// <summary>
		/// True while any one of the seven answers is chosen; the setters call ChangeCanExecute on
		/// the AsyncCommand so the button follows this value.
		/// </summary>
		bool CanExecuteContinueCommand() =>
			CoffeeSelected ||
			TeaSelected ||
			AlcoholSelected ||
			SodaSelected ||
			CarbonatedBeveragesSelected ||
			ArtificialSweetenersSelected ||
			AllOfTheAboveSelected;

		async Task ExecuteContinueCommandAsync()
		{
			// First press: grade once and switch the command into "finish" mode for the next
			// press.
			if (!IsAnswerSubmitted)
			{
				IsAnswerSubmitted = true;
				// The two result flags are always opposites. For example, with TeaSelected true,
				// AnswerCorrect becomes false and AnswerIncorrect becomes true.
				AnswerCorrect = AllOfTheAboveSelected;
				AnswerIncorrect = !AllOfTheAboveSelected;

				RadioButtonsEnabled = false;

				if (AnswerSubmitted != null)
				{
					// Awaited only when a handler is set, so a step without a host callback still
					// grades normally.
					await AnswerSubmitted();
				}
			}
			else
			{
				// Second press completes the step with no key or value. The null check on the task
				// covers a missing StepCompleted handler.
				var stepCompletedTask = StepCompleted?.Invoke(null, null);
				if (stepCompletedTask != null)
					await stepCompletedTask;
			}
		}
	}
}
