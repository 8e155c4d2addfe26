/*
 * Watches the device gyroscope and, when rotation on any axis goes past a threshold, stops
 * monitoring and calls the abort callback given at construction. The constructor subscribes to the
 * static ReadingChanged event straight away, while Start and Stop only switch sensor monitoring on
 * and off, so Dispose is what removes the handler. Sensor errors in either method are sent to the
 * event service along with the user's Id rather than thrown.
 */
using System;
using Xamarin.Essentials;

namespace RenneDex.Services
{
    public class GyroscopeTracking : IDisposable
    {
        private readonly AppTracking.IEventService _eventService;

        /// <summary>
        /// Per-axis limit in the reading's units, radians per second in Xamarin.Essentials; the
        /// absolute value is compared, so a reading of X = -2.5 also exceeds it.
        /// </summary>
        private const double MoveAlertLevel = 2d;

        readonly Action abortTestFunction;

        readonly SensorSpeed speed = SensorSpeed.Game;

        public GyroscopeTracking(AppTracking.IEventService eventService, Action functionToCall)
        {
            _eventService = eventService;
            abortTestFunction = functionToCall;

            Gyroscope.ReadingChanged += Gyroscope_ReadingChanged;
        }

        void Gyroscope_ReadingChanged(object sender, GyroscopeChangedEventArgs e)
        {
            if (Math.Abs(e.Reading.AngularVelocity.X) > MoveAlertLevel || Math.Abs(e.Reading.AngularVelocity.Y) > MoveAlertLevel || Math.Abs(e.Reading.AngularVelocity.Z) > MoveAlertLevel)
            {
                // Stopping before the callback keeps later fast readings from calling the abort
                // callback again.
                Stop();
                abortTestFunction?.Invoke();
            }
        }

        public void Start()
        {
            try
            {
                // Checking IsMonitoring keeps repeated Start calls from starting the sensor a
                // second time.
                if (!Gyroscope.IsMonitoring)
                {
                    Gyroscope.Start(speed);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Gyroscope", "Device does not support Gyroscope tracking :-( " },
            { "USERID", DataService.Me?.Id }
        };
                _eventService.TrackError(fnsEx, properties);
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Gyroscope", "Crash trying to use Gyroscope :-( " },
            { "USERID", DataService.Me?.Id }
        };
                _eventService.TrackError(ex, properties);
            }
        }

        public void Stop()
        {
            try
            {
                if (Gyroscope.IsMonitoring)
                {
                    Gyroscope.Stop();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Gyroscope", "Device does not support Gyroscope tracking :-( " },
            { "USERID", DataService.Me?.Id }
        };
                _eventService.TrackError(fnsEx, properties);
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Gyroscope", "Crash trying to use Gyroscope :-( " },
            { "USERID", DataService.Me?.Id }
        };
                _eventService.TrackError(ex, properties);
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
            // This only unsubscribes the handler and does not stop the sensor, so Stop must be
            // called separately if monitoring should end.
            if (disposing)
                // dispose managed state (managed objects).
                Gyroscope.ReadingChanged -= Gyroscope_ReadingChanged;
        }
        #endregion
    }
}
