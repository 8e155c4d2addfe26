/*
 * A content page that hands its SVG control and scroll view to the view model and binds to it. It
 * attaches the SVG tap handler while visible and detaches it when hidden. For demo users it counts
 * SVG taps, and every fifth tap fires the BalanceTrainingSettings event on the resolved state
 * machine.
 */
using RenneDex.Strings;

namespace RenneDex.Views
{
    using System;
    using System.Threading.Tasks;

    using RenneDex.DataAccess.Services;
    using RenneDex.StateMachine;
    using RenneDex.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Exercise new preview view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExerciseNewPreviewView : ContentPage
    {
        /// <summary>
        /// Count of SVG taps from a demo user since the page appeared or since the last event
        /// fired; it stays between 0 and 4 between taps.
        /// </summary>
        private int _mainMenuBackDoor;
        private readonly IDataCache _dataCache;
        private readonly Services.IPopupService _popupService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExerciseNewPreviewView"/> class.
        /// </summary>
        /// <param name="vm"><see cref="ExerciseNewPreviewViewModel"/>View model to bind.</param>
        /// <param name="dataCache"> local data cache </param>
        /// <param name="popupService">Popup service.</param>
        public ExerciseNewPreviewView(ExerciseNewPreviewViewModel vm,
                                      IDataCache dataCache,
                                      Services.IPopupService popupService)
        {
            this.InitializeComponent();

            this._dataCache = dataCache;
            this._popupService = popupService;

            // With a null view model the page gets no binding context and the controls are never
            // handed over.
            if (vm != null)
            {
                vm.SvgControl = this.SvgControl;
                vm.ScrollView = this.BranelinScrollView;
                this.BindingContext = vm;
            }
        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.SvgControl?.AssignOnTappedHandler(this.SVGControl_OnTappedEvent);
            // Taps from an earlier visit don't count toward the next five.
            this._mainMenuBackDoor = 0;
            this._popupService.HideActivityPopup();
        }

        /// <inheritdoc/>
        protected override void OnDisappearing()
        {
            // Stops tap counting and animation while the page is hidden.
            this.SvgControl?.RemoveOnTappedHandler();
            this.SvgControl?.StopAnimation();
            base.OnDisappearing();
        }
        private async void SVGControl_OnTappedEvent(object sender, Xamarin.CommunityToolkit.Effects.TouchCompletedEventArgs args)
        {
            // A null Me or a non-demo user leaves the counter unchanged.
            if(this._dataCache.Me?.IsDemoUser != true)
            {
                return;
            }

            this._mainMenuBackDoor++;
            // Taps one to four return here; the fifth reaches 5, resets to 0 and fires the event.
            if (this._mainMenuBackDoor < 5)
            {
                return;
            }

            this._mainMenuBackDoor = 0;
            await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(BranelinShared.NTAStateEnums.StateEvent.BalanceTrainingSettings).ConfigureAwait(true);
        }
    }
}
