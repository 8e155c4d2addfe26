/*
 * Fills the hub screen for the user's current education course from the data cache. InitAsync must
 * be called first. It sends the state machine to re-login when no course id is cached. Otherwise
 * it sets a default background, a lesson-count summary, and then a header, summary and background
 * chosen by matching the course id against four known ids. It signals the end through
 * OnInitComplete. The menu and back handlers move the state machine to fixed destinations.
 */
using System;
using System.Threading.Tasks;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.Forms;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.ViewModels.Bladder
{
	public class EducationCourseHubViewModel : ViewModel
	{
		readonly IDataCache _dataCache;
		readonly BranelinCloudAPI _api;

		/// <summary>
		/// Invoked at the end of a successful InitAsync, after every property has been set; it is
		/// not invoked on the re-login path.
		/// </summary>
		public Action OnInitComplete;

		string _courseHeader;
		public string CourseHeader
		{
			get { return _courseHeader; }
			private set
			{
				Set(ref _courseHeader, value);
			}
		}

		string _coursePartsSummary;
		public string CoursePartsSummary
		{
			get { return _coursePartsSummary; }
			set
			{
				Set(ref _coursePartsSummary, value);
			}
		}

		string _courseDetailedSummary;
		public string CourseDetailedSummary
		{
			get { return _courseDetailedSummary; }
			private set
			{
				Set(ref _courseDetailedSummary, value);
			}
		}

		Color _courseBackgroundColor;
		public Color CourseBackgroundColor
		{
			get { return _courseBackgroundColor; }
			private set
			{
				Set(ref _courseBackgroundColor, value);
			}
		}


		public EducationCourseHubViewModel(IDataCache dataCache, BranelinCloudAPI api)
		{
			_dataCache = dataCache;
			_api = api;
		}

		/// <summary>
		/// Fires the state event without awaiting the task that Fire returns.
		/// </summary>
		public override void OnMainMenu(object sender, EventArgs e) => AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(StateEvent.BladderTrainingSettings);

		public override void OnBackClicked(object sender, EventArgs e) => AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(StateEvent.Launchpad);

		public async Task InitAsync()
		{
			var currentCourseId = _dataCache.CurrentEducationCourse?.UserEducationCourse?.EducationCourseId;
			// A missing course, user course or course id all end here, because the
			// null-conditional chain yields null.
			if (currentCourseId is null)
			{
				await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(StateEvent.ReLogin);
				return;
			}

			// The generic background is set first so that a course id matching none of the four
			// branches still gets a color. A resource that is not a Color yields default(Color).
			CourseBackgroundColor = Application.Current.Resources["view_background"] as Color? ?? default(Color);

			// The lesson count fills the format placeholder, so a course with 5 lessons passes 5;
			// a missing lesson list passes 0.
			CoursePartsSummary = string.Format(AppResources.EducationCourseHub_PartsSummary, _dataCache.CurrentEducationCourse?.Lessons?.Count ?? 0);

			// The nullable id is compared with each known id in turn; an unknown id leaves
			// CourseHeader and CourseDetailedSummary unset.
			if (currentCourseId == EducationCourse.HydrationId)
			{
				CourseHeader = AppResources.EducationCourseHub_Header_Hydration;
				CourseDetailedSummary = AppResources.EducationCourseHub_DetailedSummary_Hydration;
				CourseBackgroundColor = Application.Current.Resources["CourseBackground_Hydration"] as Color? ?? default(Color);
			}
			else if (currentCourseId == EducationCourse.BladderIrritantsId)
			{
				CourseHeader = AppResources.EducationCourseHub_Header_BladderIrritants;
				CourseDetailedSummary = AppResources.EducationCourseHub_DetailedSummary_BladderIrritants;
				CourseBackgroundColor = Application.Current.Resources["CourseBackground_BladderIrritants"] as Color? ?? default(Color);
			}
			else if (currentCourseId == EducationCourse.EmptyingYourBladderId)
			{
				CourseHeader = AppResources.EducationCourseHub_Header_EmptyingYourBladder;
				CourseDetailedSummary = AppResources.EducationCourseHub_DetailedSummary_EmptyingYourBladder;
				CourseBackgroundColor = Application.Current.Resources["BranelinOatMilkO300"] as Color? ?? default(Color);
			}
			else if (currentCourseId == EducationCourse.NightTimePeeingId)
			{
				CourseHeader = AppResources.EducationCourseHub_Header_NightTimePeeing;
				CourseDetailedSummary = AppResources.EducationCourseHub_DetailedSummary_NightTimePeeing;
				CourseBackgroundColor = Application.Current.Resources["BranelinClayC100"] as Color? ?? default(Color);
			}

			OnInitComplete?.Invoke();
		}
	}
}
