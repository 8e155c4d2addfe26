/*
 * Runs a whole-second countdown for an exercise and shows either a vector or a bitmap exercise
 * picture. StartTimer seeds SecondsRemaining and starts a repeating one-second System.Timers.Timer
 * whose Elapsed handler counts it down, and the layout's countdown label binds to
 * SecondsRemaining. When the count reaches zero, the handler releases the timer, executes the
 * bound OnTimeExpired command and plays a chime. StopTimer releases the timer early. ShowSvg and
 * ShowPng flip two flags so that only one picture is marked visible.
 */
using RenneDex.Controls;
using RenneDex.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.DeviceInterface;


namespace RenneDex.Views.Training.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InGameExerciseTimerView : ContentView, IDisposable
    {
        /// <summary>
        /// Resolved once in the constructor and used only for the expiry chime.
        /// </summary>
        private readonly ISoundService _soundService;
        private int _secondsRemaining;
        private bool _isSvgVisible;
        private bool _isPngVisible;

        /// <summary>
        /// Bound to the width request of the progress bar in the layout; this class never sets it.
        /// </summary>
        public static readonly BindableProperty ProgressWidthProperty =
            BindableProperty.Create("ProgressWidth", typeof(double), typeof(InGameExerciseTimerView));

        public static readonly BindableProperty OnTimeExpiredProperty =
            BindableProperty.Create("OnTimeExpired", typeof(ICommand), typeof(InGameExerciseTimerView));
                
        /// <summary>
        /// Held only while a countdown runs; StopTimer and expiry both set it to null, and the tick
        /// handler checks for that.
        /// </summary>
        private System.Timers.Timer _timer;
        public double ProgressWidth
        {
            get
            {
                return (double)GetValue(ProgressWidthProperty);
            }
            set
            {
                SetValue(ProgressWidthProperty, value);
            }
        }

        public ICommand OnTimeExpired
        {
            get
            {
                return GetValue(OnTimeExpiredProperty) as ICommand;
            }
            set
            {
                SetValue(OnTimeExpiredProperty, value);
            }
        }

        /// <summary>
        /// Each set raises a change notification, so the label, shown as ":" followed by the
        /// number, updates on every tick.
        /// </summary>
        public int SecondsRemaining
        {
            get => _secondsRemaining;
            set
            {
                _secondsRemaining = value;
                OnPropertyChanged(nameof(SecondsRemaining));
            }
        }

        public bool IsSvgVisible
        {
            get => _isSvgVisible;
            set
            {
                _isSvgVisible = value;
                OnPropertyChanged(nameof(IsSvgVisible));
            }
        }

        public bool IsPngVisible
        {
            get => _isPngVisible;
            set
            {
                _isPngVisible = value;
                OnPropertyChanged(nameof(IsPngVisible));
            }
        }

        public InGameExerciseTimerView()
        {
            InitializeComponent();
            _soundService = AutoFacResolver.Resolve<ISoundService>();            
        }

        public void StartTimer(TimeSpan timeToExpire)
        {
            // The fraction is truncated, so 3.7 seconds gives 3 and expiry comes on the third
            // tick. A zero or negative span still waits one tick, dropping to -1 before it
            // expires.
            SecondsRemaining = (int)timeToExpire.TotalSeconds;

            _timer = new System.Timers.Timer
            {
                AutoReset = true,
            };

            _timer.Elapsed += OnTimerElapsed;

            _timer.Interval = 1000; // Every second
            _timer.Start();
        }

        public void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Tints the picture with the app's branelin_blue resource, then shows it alone; both
        /// pictures share one grid cell, so ShowPng does the reverse.
        /// </summary>
        public void ShowSvg(string svgImage)
        {
            SVGServices.LoadImage(ExerciseSvg, svgImage, (Color)Xamarin.Forms.Application.Current.Resources["branelin_blue"]);
            IsSvgVisible = true;
            IsPngVisible = false;
        }

        public void ShowPng(string exerciseCode)
        {
            ExercisePng.Source = SVGServices.LoadPngThumbnail(exerciseCode);
            IsSvgVisible = false;
            IsPngVisible = true;
        }

        private void OnTimerElapsed(Object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(OnTimerTick);
        }

        private void OnTimerTick()
        {
            --SecondsRemaining;

            // Expiry work runs only while a timer is held, so a tick after StopTimer or after
            // expiry does not run the command or chime again.
            if (SecondsRemaining <= 0 && _timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;

                // The command receives a null parameter.
                OnTimeExpired?.Execute(null);
                _soundService.PlayGameSound(GameSounds.Ding);
            }
        }
                
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases any running timer; subclasses may override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopTimer();
            }
        }
    }
}
