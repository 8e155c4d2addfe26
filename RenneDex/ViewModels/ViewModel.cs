/*
 * Shared base for the app's view models. Set and NotifyPropertyChanged raise PropertyChanged for
 * data binding, and two helpers drive popups between state-machine steps. ShowEduContent fetches
 * educational blurbs and shows them in an intro popup. ProcessCloudResult turns a server training
 * response into blurb popups or a direct NextState. The blurbsComplete source links
 * ProcessCloudResult to the BlurbsComplete callback: it is replaced before each popup and awaited
 * until the callback completes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using RenneDex.AppTracking;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.Views.Training.Onboarding;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
	public abstract class ViewModel : INotifyPropertyChanged
	{
		public const string PhysicalCheckIn = "ME_";
		public const string PhysicalCheckInStandUp = "ME_001_X";
		public const string PhysicalCheckInTandemStand = "ME_002_X";
		public const string SurveyCheckIn = "MES";
		public const string StaticExercise = "STAB";

		public Func<bool, bool, Task> SlideAsync { get; set; }
		public Action<string> SetPageTitle { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected TaskCompletionSource<bool> blurbsComplete;

		public event EventHandler StopGame;

		protected long CurrentSecondsLeft { get; set; }
		protected System.Threading.Timer TotalTimer { get; set; }
		protected List<string> DualTaskCodeWithOptions { get; } = new List<string>(){ "game_simon", "game_dots", "game_digit" };

		// The shared services, for the view models that use them without injecting them.
		protected IPopupService PopupServices => AutoFacResolver.Resolve<IPopupService>();
		private readonly BranelinCloudAPI cloudApi;
		protected BranelinCloudAPI _cloudApi => cloudApi ?? AutoFacResolver.Resolve<BranelinCloudAPI>();

		protected ViewModel()
		{
		}

		protected ViewModel(BranelinCloudAPI branelinCloudApi)
		{
			cloudApi = branelinCloudApi;
		}

		/// <summary>
		/// Always raises the event, even when the new value equals the old one; CallerMemberName
		/// supplies the calling property's name.
		/// </summary>
		protected void Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
		{
			field = newValue;
			NotifyPropertyChanged(propertyName);
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual void OnBackClicked(object sender, EventArgs e) { }
		public virtual void OnMainMenu(object sender, EventArgs e) { }
		public virtual void OnHelpMenu(object sender, EventArgs e) { }

		public virtual void OnStopGame()
		{
			StopGame?.Invoke(this, null);
		}

		/// <summary>
		/// Returns true only when at least one blurb came back. The view model behind Day1IntroView
		/// receives the machine and event so it can advance the flow itself, and the cache records
		/// that education was shown.
		/// </summary>
		protected async Task<bool> ShowEduContent(BranelinCloudAPI cloudApi, IPopupService popupService,
		                                          IAsyncStateMachine<IComparable, IComparable> subMachine, 
		                                          IComparable eventToFire)
		{
			var dataCache = AutoFacResolver.Resolve<RenneDex.DataAccess.Services.IDataCache>();
			var edus = await cloudApi.GetEducationalBlurbsAsync();
			if (edus.Count > 0)
			{
				var view = AutoFacResolver.Resolve<Day1IntroView>();
				((RenneDex.ViewModels.Onboarding.Day1IntroViewModel)view.BindingContext).Init(edus, LayoutOptions.StartAndExpand, 0, TextAlignment.Start, TextAlignment.Center, subMachine, eventToFire);
				await popupService.PushPopupAsync(view);
				dataCache.EducationShown = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true for a null result or a result without an error. It returns false when Item2
		/// holds an error, and then nothing is shown or fired.
		/// </summary>
		protected async Task<bool> ProcessCloudResult(IPopupService popupService, Tuple<DataAccess.Models.TrainingSessionResponseModel, DataAccess.Models.ErrorMessage> cloudResult, IAsyncStateMachine<IComparable, IComparable> subMachineStates = null, Dictionary<string, object> onShowEventData = null, Dictionary<string, object> onCloseEventData = null)
		{
			if (cloudResult == null)
			{
				return true;
			}

			if (cloudResult.Item2 == null)
			{
				var model = cloudResult.Item1;
				var showBlurbs = false;

				//see if there are blurbs to show
				if (model?.Blurbs != null && model.Blurbs.Count > 0)
				{
					showBlurbs = true;

					foreach(var blurb in model.Blurbs)
					{
						if (string.IsNullOrEmpty(blurb.NextActionText))
						{
							blurb.NextActionText = AppResources.Blurb_DefaultNext;
						}
					}

				}
				//see if there are blurbs to show (old style)
				else if (model?.ObsoleteBlurbs != null && model.ObsoleteBlurbs.Count > 0)
				{
					// Old-style blurbs are plain strings, so each one becomes a BlurbModel with
					// only Text set; for example, two strings give a Blurbs list of two models.
					// New-style blurbs win when both lists are present.
					showBlurbs = true;
					model.Blurbs = new System.Collections.Generic.List<RenneDex.DataAccess.Models.BlurbModel>();
					foreach (var blurb in model.ObsoleteBlurbs)
					{
						model.Blurbs.Add(new DataAccess.Models.BlurbModel() { Text = blurb });
					}
				}

				if (showBlurbs)
				{
					// A fresh source for each popup, so the await below waits for this popup's
					// BlurbsComplete callback and not a result left over from an earlier one.
					blurbsComplete = new TaskCompletionSource<bool>();
					await popupService.ShowPopupBlurb(model.Blurbs, model.BlurbIcon, subMachineStates, NTAStateEnums.StateEvent.NextState, 0, BlurbsComplete, TextAlignment.Center, true, onShowEventData, onCloseEventData);
					await blurbsComplete.Task;
				}
				else if (subMachineStates != null)
				{
					await subMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}

				return true;
			}

			return false;
		}

		protected void BlurbsComplete(object sender, EventArgs args)
		{
			try
			{
				// TrySetResult ignores a second completion instead of throwing, so repeated
				// callbacks do nothing.
				blurbsComplete.TrySetResult(true);
			}
			catch (ObjectDisposedException e)
			{
				AutoFacResolver.Resolve<IDebugService>().TrackError(e);
			}
		}
	}
}
