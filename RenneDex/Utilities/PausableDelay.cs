using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenneDex.Utilities
{
    /// <summary>
    /// An object that's more useful than standard "Task.Delay". This sort of Task.Delays with support for Pause and Resume.
    /// This is required for the NTA Bladder/Bowel course for example in a NTA lesson we need to time how long a user has been reading something and
    /// requires actual interactivity before the user "completes" the lesson.
    /// </summary>
    public class PausableDelay : IDisposable
    {
        private readonly TimeSpan _delayTimeSpan;
        private readonly Action _delayComplete;
        private DateTime? _timeDelayStarted;
        private DateTime? _timeDelayPaused;
        private TimeSpan _totalDelayElapsed = TimeSpan.Zero;
        private CancellationTokenSource _cancellationTokenSource;

        public PausableDelay(TimeSpan delayTimeSpan, Action delayComplete)
        {
            this._delayTimeSpan = delayTimeSpan;
            this._delayComplete = delayComplete;

            this.Initialize();
        }

        private void Initialize()
        {
            this._totalDelayElapsed = TimeSpan.Zero;
            this._timeDelayStarted = null;
            this._timeDelayPaused = null;
            this._cancellationTokenSource?.Dispose();
            this._cancellationTokenSource = new CancellationTokenSource();
        }

        public async Task ToggleDelayAsync()
        {
            // Not started
            if (this._timeDelayStarted == null)
            {
                await this.DelayAsync().ConfigureAwait(false);
                return;
            }

            if (this._timeDelayPaused != null)
            {
                // Resume
                TimeSpan elapsed = this._timeDelayPaused.Value - this._timeDelayStarted.Value;
                this._totalDelayElapsed += elapsed;
                TimeSpan remain = this._delayTimeSpan - this._totalDelayElapsed;
                this._timeDelayStarted = DateTime.Now;
                this._timeDelayPaused = null;
                if (remain > TimeSpan.Zero)
                {
                    try
                    {
                        await Task.Delay(remain, this._cancellationTokenSource.Token).ConfigureAwait(true);
                    }
                    catch (TaskCanceledException)
                    {
                        // Paused again before the delay finished
                        return;
                    }
                }

                this.Initialize();
                this._delayComplete();
                return;
            }  
            else
            {
                // Pause
                this._timeDelayPaused = DateTime.Now;
                this._cancellationTokenSource.Cancel();
                this._cancellationTokenSource.Dispose();
                this._cancellationTokenSource = new CancellationTokenSource();

            }
        }

        public async Task DelayAsync()
        {
            try
            {
                this.Initialize();

                // Keep track of when the delay was started so that isn't a never ending delay if paused
                this._timeDelayStarted = DateTime.Now;
                await Task.Delay(this._delayTimeSpan, this._cancellationTokenSource.Token).ConfigureAwait(true);
                this.Initialize();
                this._delayComplete();
            }
            catch (TaskCanceledException)
            {
                // Task Cancelled by the User: Ignore
            }
        }

        public void Dispose()
        {
            this._cancellationTokenSource?.Dispose();
        }
    }
}
