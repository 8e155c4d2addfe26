// Stand-in for Xamarin.Essentials.Accelerometer and Gyroscope: the phone's sensors give no readings of
// their own; while the app monitors one, each reading the host sends (SendReading) goes to its listeners.
using System;
using System.Numerics;

namespace Xamarin.Essentials
{
    /// <summary>
    /// This stub's enum has only Default and Game, while Xamarin.Essentials also defines UI and
    /// Fastest.
    /// </summary>
    public enum SensorSpeed
    {
        Default = 0,
        Game = 2
    }

    public static class Accelerometer
    {
        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// The speed is ignored here, and Start never throws FeatureNotSupportedException, unlike
        /// Xamarin.Essentials, which uses the speed to set the sensor's rate and throws that
        /// exception on a phone without the sensor.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
                throw new InvalidOperationException("Accelerometer has already been started.");
            IsMonitoring = true;
        }

        public static void Stop() => IsMonitoring = false;

        // Acceleration in G on each axis.
        public static void SendReading(float x, float y, float z)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(new AccelerometerData(new Vector3(x, y, z))));
        }
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(Vector3 acceleration) => Acceleration = acceleration;

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading) => Reading = reading;

        public AccelerometerData Reading { get; }
    }

    public static class Gyroscope
    {
        public static event EventHandler<GyroscopeChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring { get; private set; }

        public static void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
                throw new InvalidOperationException("Gyroscope has already been started.");
            IsMonitoring = true;
        }

        public static void Stop() => IsMonitoring = false;

        // Angular velocity in radians per second about each axis.
        public static void SendReading(float x, float y, float z)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(null, new GyroscopeChangedEventArgs(new GyroscopeData(new Vector3(x, y, z))));
        }
    }

    public readonly struct GyroscopeData
    {
        public GyroscopeData(Vector3 angularVelocity) => AngularVelocity = angularVelocity;

        public Vector3 AngularVelocity { get; }
    }

    public class GyroscopeChangedEventArgs : EventArgs
    {
        public GyroscopeChangedEventArgs(GyroscopeData reading) => Reading = reading;

        public GyroscopeData Reading { get; }
    }
}
