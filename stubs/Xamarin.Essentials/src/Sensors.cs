// Stand-in for Xamarin.Essentials Accelerometer, Vibration and TextToSpeech: the device prints what it does and raises a shake on command.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Game
    }

    public static class Accelerometer
    {
        public static event EventHandler ShakeDetected;

        public static bool IsMonitoring { get; private set; }

        public static void Start(SensorSpeed sensorSpeed)
        {
            IsMonitoring = true;
        }

        /// <summary>Called by the device for its "shake" command; a shake is only noticed while monitoring. Returns whether it was.</summary>
        public static bool SimulateShake()
        {
            if (!IsMonitoring)
            {
                return false;
            }

            ShakeDetected?.Invoke(null, EventArgs.Empty);
            return true;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Vibration
    {
        public static void Vibrate() => Console.WriteLine("[device] vibrates");
    }

    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default)
        {
            Console.WriteLine("[device] speaks: " + text);
            return Task.CompletedTask;
        }
    }
}
