// Stand-in for Xamarin.Essentials' Accelerometer (the library is not usable here): it reports
// only the readings the phone stand-in gives it (OnReading), and only while monitoring.
using System;
using System.Numerics;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default = 0,
        UI = 1,
        Game = 2,
        Fastest = 3
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(Vector3 acceleration)
        {
            Acceleration = acceleration;
        }

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading)
        {
            Reading = reading;
        }

        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        public static bool IsMonitoring { get; private set; }

        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        /// <summary>
        /// The speed is ignored and a second Start is accepted, where Xamarin.Essentials throws if
        /// monitoring has already started.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            IsMonitoring = true;
        }

        public static void Stop()
        {
            IsMonitoring = false;
        }

        internal static void OnReading(Vector3 acceleration)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(new AccelerometerData(acceleration)));
        }
    }
}
