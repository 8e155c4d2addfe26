/*
 * Drives a single-choice screen where the user picks one of six drinks or ingredients and then
 * continues. Each selection property clears the other five when it becomes true, so at most one is
 * selected at a time. The continue command is enabled only while one is selected. When it runs, it
 * reports the step as finished with the key "target irritant" and the chosen item's text.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Bladder
{
	public class CustomIrritantChallengeViewModel : BaseStepViewModel
	{
		public ICommand ContinueCommand { get; }

		private bool _coffeeSelected;
		public bool CoffeeSelected
		{
			get { return _coffeeSelected; }
			set
			{
				// Clearing the others only when value is true stops the setters from calling each
				// other forever: the other setters receive false and do not clear anything
				// further.
				Set(ref _coffeeSelected, value);

				if (value)
				{
					// Clearing happens before ChangeCanExecute, so the command's re-check sees the
					// final state with only this option left true.
					TeaSelected = false;
					AlcoholSelected = false;
					SodaSelected = false;
					CarbonatedBeveragesSelected = false;
					ArtificialSweetenersSelected = false;
					
					(ContinueCommand as Command)?.ChangeCanExecute();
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
					
					(ContinueCommand as Command)?.ChangeCanExecute();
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

					(ContinueCommand as Command)?.ChangeCanExecute();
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

					(ContinueCommand as Command)?.ChangeCanExecute();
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

					(ContinueCommand as Command)?.ChangeCanExecute();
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

					(ContinueCommand as Command)?.ChangeCanExecute();
				}
			}
		}
		
		public CustomIrritantChallengeViewModel()
		{
			// Passing CanExecuteContinueCommand makes the Command disabled until an option is
			// chosen; each selection setter calls ChangeCanExecute so a bound button is
			// re-evaluated.
			ContinueCommand = new Command(ExecuteContinueCommand, CanExecuteContinueCommand);
		}

		private bool CanExecuteContinueCommand() =>
			CoffeeSelected ||
			TeaSelected ||
			AlcoholSelected ||
			SodaSelected ||
			CarbonatedBeveragesSelected ||
			ArtificialSweetenersSelected;

		/// <summary>
		/// The expression-bodied void method discards whatever StepCompleted returns, and nothing
		/// happens when no handler is attached.
		/// </summary>
		private void ExecuteContinueCommand() =>
			StepCompleted?.Invoke("target irritant", GetSelected());

		/// <summary>
		/// Maps the selected flag to its text by checking in a fixed order. Because the setters
		/// keep at most one flag true, that order only matters if the flags are set some other way;
		/// with none set it returns null.
		/// </summary>
		private string GetSelected()
		{
			if (CoffeeSelected)
				return "coffee";

			if (TeaSelected)
				return "tea";

			if (AlcoholSelected)
				return "alcohol";

			if (SodaSelected)
				return "soda";

			if (CarbonatedBeveragesSelected)
				return "carbonated beverages";

			if (ArtificialSweetenersSelected)
				return "artificial sweeteners";

			return null;
		}
	}
}
