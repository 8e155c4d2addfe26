/*
 * Runs a timed countdown popup. DisplayProgressCircle creates the paints and starts two threading
 * timers: one advances a gauge by one degree per tick, and the other plays a tick sound and lowers
 * the displayed number each second. Drawing is posted to the main thread through ProgressCircle,
 * which must be set before the countdown starts. When the gauge reaches 360 degrees, or a draw
 * hits a disposed object, the timers and paints are released and ProgressComplete fires.
 * SetTimeout must be called before DisplayProgressCircle to change the five-second default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Markdig;
using Markdig.Extensions.EmphasisExtras;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class ProgressPopupViewModel : ViewModel, IDisposable
    {
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;
        private readonly ISoundService _soundService;

        /// <summary>
        /// Serializes a gauge tick against the completion path, so completion cannot cancel while a
        /// tick is between its cancellation check and its draw request.
        /// </summary>
        private readonly SemaphoreSlim _stopOnce = new SemaphoreSlim(1, 1);
        private bool _disposed;
        private CancellationTokenSource _cancellationTokenSource;
        private SemaphoreSlim _cancelAck;
        private const int DegreesToMove = 1;
        private SKPaint _gaugePaint;
        private SKPaint _textPaint;
        private int _currentDegree;
        private Timer _timer;
        private Timer _soundTimer;
        /// <summary>
        /// This is the countdown length in seconds and also the largest number shown.
        /// </summary>
        private int _timeout = 5;
        private int _counter;
        private string _counterDisplay;
        private ProgressCircle _progressCircle;
        private string _titleText;
        private string _detailText;

        public event EventHandler ProgressComplete;

        public ProgressCircle ProgressCircle
        {
            get => _progressCircle;
            set => Set(ref _progressCircle, value);
        }

        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }

        public string DetailText
        {
            get => _detailText;
            set => Set(ref _detailText, value);
        }

        public ProgressPopupViewModel(IDataCache dataCache, IDebugService debugService, ISoundService soundService)
        {
            _dataCache = dataCache;
            _debugService = debugService;
            _soundService = soundService;
            TitleText = AppResources.ProgressPopup_Title;
            var pipeline = new MarkdownPipelineBuilder().UsePreciseSourceLocation().UseEmphasisExtras(EmphasisExtraOptions.Default).Build();
            // There is no detail text on the first day of training; on other days the resource
            // Markdown is rendered to HTML with emphasis extras.
            DetailText = _dataCache.FirstDayOfTraining ? string.Empty : Markdown.ToHtml(AppResources.ProgressPopup_Detail, pipeline);
        }

        public void SetTimeout(int seconds)
        {
            _timeout = seconds;
        }

        public void DisplayProgressCircle()
        {
            _gaugePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.White.ToSKColor(),
                StrokeWidth = 40,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            _textPaint = new SKPaint
            {
                TextAlign = SKTextAlign.Center,
                TextSize = 125,
                Typeface = SKTypeface.FromFamilyName("Bookmania"),
                Style = SKPaintStyle.Fill,
                Color = Color.White.ToSKColor(),
                IsAntialias = true
            };

            // With a timeout of 5 the counter starts at 6, and the first sound tick fires at once
            // and lowers it to 5, so the display shows 5, 4, 3 and so on, one step per second.
            _counter = _timeout + 1;
            Start(0, _timeout, 1000);
        }

        private void Start(int startValue, int endValue, int interval)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancelAck = new SemaphoreSlim(0, 10); // For ack from threads
            _timer?.Dispose();

            var temp = 0;

            if (endValue > 0)
            {
                // This uses integer division, so with a start value of 0 the gauge begins at 0
                // degrees.
                _currentDegree = startValue / endValue;
                // temp is the number of degrees covered per interval: 360 / 5 = 72 for a
                // five-second countdown.
                temp = 360 / endValue;
            }
            else
            {
                _currentDegree = 0;
            }

            if (temp > 0)
            {
                // The gauge period is interval / temp ms, so 1000 / 72 = 13 ms, and 360 one-degree
                // ticks take about 4.7 s. Both timers start immediately with a due time of 0.
                _timer = new Timer(OnTimerTick, null, 0, interval / temp);
                _soundTimer = new Timer(OnSoundTimer, null, 0, 1000);
            }
            else
            {
                // A timeout of zero or less, or one above 360, leaves temp at 0, so the popup
                // completes at once without drawing.
                Stop();
                ProgressComplete?.Invoke(this, null);
            }
        }

        public void Stop()
        {
            _timer?.Dispose();
            _soundTimer?.Dispose();
            _gaugePaint?.Dispose();
            _textPaint?.Dispose();
        }

        /// <summary>
        /// Timer on which we keep drawing the gauge until it reaches a full circle
        /// </summary>
        /// <param name="state"></param>
        private void OnTimerTick(object state)
        {
            // This stays blank until the sound timer has lowered the counter to the timeout.
            _counterDisplay = _counter > _timeout ? string.Empty : _counter.ToString(CultureInfo.InvariantCulture);

            try
            {
                if (_currentDegree < 360)
                {
                    _stopOnce.Wait();
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    _currentDegree += DegreesToMove;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The third argument falls from 359 to 0 as degrees accumulate.
                            _progressCircle.DrawGauge(_gaugePaint, 0, 360 - _currentDegree, _cancellationTokenSource.Token, _cancelAck, _textPaint, _counterDisplay);
                        }
                        catch (ObjectDisposedException ex)
                        {
                            // Stop can dispose the paints while a queued draw is still pending;
                            // the resulting ObjectDisposedException ends the countdown and still
                            // reports completion.
                            Stop();
                            ProgressComplete?.Invoke(this, null);
                            ProgressComplete = null;
                            _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
                        }
                    });

                    _stopOnce.Release();
                }
                else
                {
                    // Ticks already queued by the timer can arrive after completion, and the
                    // nulled timer makes them return here so ProgressComplete is not raised twice.
                    if (_timer == null)
                    {
                        return;
                    }

                    _timer?.Dispose();
                    _timer = null;

                    // acquire the semaphore so we don't cancel an in-flight tick which would cause a deadlock
                    _stopOnce.Wait();
                    _cancellationTokenSource.Cancel();
                    _cancelAck.Wait(250); // wait until all threads signal they have terminated before disposing.
                    Stop();
                    ProgressComplete?.Invoke(this, null);
                    // The handler list is cleared after firing so subscribers are called once and
                    // are no longer referenced.
                    ProgressComplete = null;
                    _stopOnce.Release();
                }
            }
            catch (ObjectDisposedException ex)
            {
                Stop();
                ProgressComplete?.Invoke(this, null);
                ProgressComplete = null;
                _debugService.TrackError(ex, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Timer for playing the ticking sound
        /// </summary>
        /// <param name="state"></param>
        private void OnSoundTimer(object state)
        {
            // Runs once per second from the start, independently of the gauge timer, until Stop
            // disposes it.
            _soundService.PlayGameSound(GameSounds.SingleTick);
            _counter--;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed check makes a second Dispose a no-op. Stop runs first to end the timers
        /// before the token source and semaphores are disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_disposed)
            {
                return;
            }

            if (isDisposing)
            {
                Stop();
                _cancellationTokenSource?.Dispose();
                _cancelAck?.Dispose();
                _stopOnce?.Dispose();
            }

            _disposed = true;
        }
    }
}
