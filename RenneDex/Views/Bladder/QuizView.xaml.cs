/*
 * Runs a quiz page that shows one step view at a time. The constructor hands two callbacks to the
 * view model. When its setup completes, a view is built and initialized for each question step. On
 * each step change, the matching view is swapped into the templated control and the back button is
 * switched off on the first step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Services;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class QuizView : ContentPage
  {
    readonly IDataCache _dataCache;
    readonly App _app;
    /// <summary>
    /// Assigned only in OnViewModelInitCompleteAsync, which must run before any step change reads
    /// it.
    /// </summary>
    IReadOnlyList<BaseStepView> _stepViews;

    public QuizViewModel ViewModel { get; }

    public QuizView(QuizViewModel viewModel,
                    App app,
                    IDataCache dataCache)
    {
      InitializeComponent();
      BindingContext = ViewModel = viewModel;
      _dataCache = dataCache;
      _app = app;
      ViewModel.CurrentStepChanged = OnViewModelCurrentStepChanged;
      ViewModel.InitCompleteAsync = OnViewModelInitCompleteAsync;
    }

    async Task OnViewModelInitCompleteAsync()
    {
      _app.SetPageTitle(this, _dataCache.CurrentEducationCourse.EducationCourse.CourseTitle + AppResources.Bladder_Education_Quiz_Title);

      var stepViewBuildingList = new List<BaseStepView>();
      foreach (var baseStepViewModel in ViewModel.StepViewModels)
      {
        var view = await this.CreateCorrespondingView(baseStepViewModel);
        // Non-question steps yield null and get no view, so switching to one keeps the previous
        // template.
        if (view != null) stepViewBuildingList.Add(view);
      }

      _stepViews = stepViewBuildingList.AsReadOnly();
    }

    async Task<BaseStepView> CreateCorrespondingView(BaseStepViewModel stepViewModel)
    {
      if (stepViewModel is QuizQuestionViewModel question)
      {
        var view = new QuizQuestionView(question);
        // Views are initialized one at a time in step order before the list is published.
        await view.ViewModel.InitializeAsync();
        return view;
      }

      return null;
    }

    void OnViewModelCurrentStepChanged()
    {
      var currentStepView = _stepViews.FirstOrDefault(sv => sv.BaseViewModel == ViewModel.CurrentStepViewModel);
      if (currentStepView != null)
      {
        // The template factory returns this same view instance every time it is applied.
        QuizTemplatedView.ControlTemplate = new ControlTemplate(() => currentStepView);
      }

      // Index 0 has no earlier step to return to; later steps pass the view model to the back
      // handling.
      if (ViewModel.CurrentQuizStepIndex == 0) _app.DisableBackButton(this);
      else _app.EnableBackButton(this, ViewModel);
    }
  }
}
