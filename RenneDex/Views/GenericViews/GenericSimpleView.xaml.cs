/*
 * Shows a logo, heading, description and button whose content comes from Init, and draws the logo
 * each time the page appears. A button press hands control back to the caller by firing the stored
 * event or completing the stored task, so Init must run before the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using RenneDex.Controls.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.GenericViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericSimpleView
    {
        #region Fields

        string _svgLogo;
        IAsyncStateMachine<IComparable, IComparable> _stateMachine;
        IComparable _eventToFire;
        TaskCompletionSource<bool> _taskCompletionSource;
        bool _executing;

        #endregion

        #region Constructor

        public GenericSimpleView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void Init(string svgLogo, string heading, string description, string button,
            IAsyncStateMachine<IComparable, IComparable> stateMachine, IComparable eventToFire,
            TaskCompletionSource<bool> taskCompletionSource)
        {
            // The logo is only stored here; it is drawn later in OnAppearing.
            _svgLogo = svgLogo;
            HeadlineText.Text = heading;
            DescriptionText.Text = description;
            NextButton.Text = button;
            _stateMachine = stateMachine;
            _eventToFire = eventToFire;
            _taskCompletionSource = taskCompletionSource;
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Logo.SetSVG(new Tuple<List<string>, string>(null, _svgLogo), SvgDataType.SvgImage, Xamarin.Forms.Color.Green, true);
            BranelinScrollView.ForceUpdate();
        }

        #endregion

        #region Events

        async void NextButton_OnClicked(object sender, EventArgs e)
        {
            // Ignores a click that arrives while an earlier one is still inside this handler.
            if (_executing == true) return;
            _executing = true;

            // The state machine takes priority: when both targets are given, the task source is
            // never completed.
            if (_stateMachine != null)
            {
                await _stateMachine.Fire(_eventToFire);
            }
            else if (_taskCompletionSource != null)
            {
                // TrySetResult returns false instead of throwing if the task has already finished,
                // so later presses change nothing.
                _taskCompletionSource.TrySetResult(true);
            }

            _executing = false;
        }

        #endregion
    }
}
