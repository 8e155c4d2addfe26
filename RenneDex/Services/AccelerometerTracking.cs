/*
 * Watches the shared accelerometer during a test and calls a caller-supplied abort action once any
 * axis passes a fixed acceleration. The constructor hooks the static reading event, Start waits a
 * settling delay before turning the sensor on, and the handler calls Stop before invoking the
 * abort action. Stop cancels a pending delay and turns the sensor off. Sensor failures in Start
 * and Stop are sent to the debug service with the cached user's id. Dispose unhooks the event and
 * releases the cancellation source.
 */
using System;
using System.Threading.Tasks;
using RenneDex.DataAccess.Services;
using Xamarin.Essentials;
using RenneDex.AppTracking;
using System.Threading;

namespace RenneDex.Services
{
    public class AccelerometerTracking : IDisposable
    {
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;

        /// <summary>
        /// Invoked with no arguments after a sharp movement; it may be null, in which case nothing
        /// is called.
        /// </summary>
        private readonly Action abortTestFunction;

        /// <summary>
        /// Milliseconds that Start waits before turning the sensor on.
        /// </summary>
        private const int ShakingDelay = 3000;

        /// <summary>
        /// Per-axis limit compared with the absolute reading in g; gravity alone gives about 1 g on
        /// the axis facing down when the device is at rest.
        /// </summary>
        private const double MoveAlertLevel = 1.6;

        private CancellationTokenSource cancellationSource;

        private readonly SensorSpeed speed = SensorSpeed.Game;

        public AccelerometerTracking(IDataCache dataCache, IDebugService debugService, Action functionToCall)
        {
            _dataCache = dataCache;
            _debugService = debugService;
            cancellationSource = new CancellationTokenSource();
            abortTestFunction = functionToCall;
            // The event is static, so this subscription outlives the instance until Dispose
            // removes it.
            Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
        }

        void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            var xCoordinate = e.Reading.Acceleration.X;
            var yCoordinate = e.Reading.Acceleration.Y;
            var zCoordinate = e.Reading.Acceleration.Z;
            // Each axis is checked on its own: a reading of (0.2, -1.7, 0.1) trips the check
            // because |-1.7| > 1.6.
            if (Math.Abs(xCoordinate) > MoveAlertLevel || Math.Abs(yCoordinate) > MoveAlertLevel || Math.Abs(zCoordinate) > MoveAlertLevel)
            {
                Stop();
                abortTestFunction?.Invoke();
            }
        }

        /// <summary>
        /// Async void means the caller cannot await this method, so every failure is caught here
        /// instead of being passed on.
        /// </summary>
        public async void Start()
        {
            try
            {
                // Monitor device Accelerometer for movement.
                if (!Accelerometer.IsMonitoring)
                {
                    // If Stop cancels during this wait, TaskCanceledException is thrown and
                    // swallowed below, so the sensor is never started.
                    await Task.Delay(ShakingDelay, cancellationSource.Token);
                    Accelerometer.Start(speed);
                }
            }
            catch (TaskCanceledException) { }
            catch (FeatureNotSupportedException ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    { "Accelerometer", "Device does not support Accelerometer tracking :-( " },
                    { "USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(ex, properties);
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    { "Accelerometer", "Crash trying to use Accelerometer :-( " },
                    { "USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(ex, properties);
            }
        }

        public void Stop()
        {
            try
            {
                if (cancellationSource != null)
                {
                    cancellationSource.Cancel();
                    cancellationSource.Dispose();
                    cancellationSource = new CancellationTokenSource();
                }
                if (Accelerometer.IsMonitoring)
                    Accelerometer.Stop();
            }
            catch (FeatureNotSupportedException ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    { "Accelerometer", "Device does not support Accelerometer tracking :-( " },
                    { "USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(ex, properties);
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    { "Accelerometer", "Crash trying to use Accelerometer :-( " },
                    { "USERID", _dataCache.Me?.Id}
                };
                _debugService.TrackError(ex, properties);
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler keeps the static event from calling into a disposed
                // instance.
                Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;

                if (this.cancellationSource != null)
                {
                    this.cancellationSource.Dispose();
                    this.cancellationSource = null;
                }

            }
        }

        #endregion

    }
}
