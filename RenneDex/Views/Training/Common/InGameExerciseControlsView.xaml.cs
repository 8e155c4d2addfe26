/*
 * The Stop and Next buttons under a game. Stop runs OnStop; Next runs OnNext and shows only while
 * IsNextVisible, enabled while IsNextEnabled.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InGameExerciseControlsView : ContentView
    {
        /// <summary>
        /// OnStop and OnNext have no default value, so they stay null until set or bound.
        /// </summary>
        public static readonly BindableProperty OnStopProperty =
            BindableProperty.Create(nameof(OnStop), typeof(ICommand), typeof(InGameExerciseControlsView));
        public static readonly BindableProperty OnNextProperty =
            BindableProperty.Create(nameof(OnNext), typeof(ICommand), typeof(InGameExerciseControlsView));
        /// <summary>
        /// Both flags default to true, so a page that never binds them gets a Next button that is
        /// visible and enabled.
        /// </summary>
        public static readonly BindableProperty IsNextVisibleProperty =
            BindableProperty.Create(nameof(IsNextVisible), typeof(bool), typeof(InGameExerciseControlsView), true);
        public static readonly BindableProperty IsNextEnabledProperty =
            BindableProperty.Create(nameof(IsNextEnabled), typeof(bool), typeof(InGameExerciseControlsView), true);

        public InGameExerciseControlsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These wrappers only pass values through GetValue and SetValue; bindings write the
        /// BindableProperty directly, so logic added here would be skipped whenever a bound value
        /// changes.
        /// </summary>
        public ICommand OnStop { get => (ICommand)GetValue(OnStopProperty); set => SetValue(OnStopProperty, value); }
        public ICommand OnNext { get => (ICommand)GetValue(OnNextProperty); set => SetValue(OnNextProperty, value); }
        public bool IsNextVisible { get => (bool)GetValue(IsNextVisibleProperty); set => SetValue(IsNextVisibleProperty, value); }
        public bool IsNextEnabled { get => (bool)GetValue(IsNextEnabledProperty); set => SetValue(IsNextEnabledProperty, value); }
    }
}
