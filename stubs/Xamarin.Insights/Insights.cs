// Stand-in for Xamarin.Insights: the analytics and crash-report service is not rebuilt; what the
// app hands it is written to the log (standard error) instead of being sent anywhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Xamarin
{
    public interface ITrackHandle
    {
        IDictionary<string, string> Data { get; }
        void Start();
        void Stop();
    }

    public static class Insights
    {
        public enum Severity
        {
            Warning,
            Error,
            Critical
        }

        public static void Report(Exception exception)
        {
            Report(exception, Severity.Error);
        }

        public static void Report(Exception exception, Severity severity)
        {
            Log("report " + severity + ": " + exception);
        }

        public static ITrackHandle TrackTime(string identifier)
        {
            return new TrackHandle(identifier);
        }

        internal static void Log(string line)
        {
            Console.Error.WriteLine("[Insights] " + line);
        }

        class TrackHandle : ITrackHandle
        {
            readonly string _identifier;
            readonly Stopwatch _watch = new Stopwatch();

            public TrackHandle(string identifier)
            {
                _identifier = identifier;
            }

            public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();

            public void Start()
            {
                _watch.Start();
            }

            public void Stop()
            {
                _watch.Stop();
                var data = new List<string>();
                foreach (var pair in Data)
                    data.Add(pair.Key + "=" + pair.Value);
                Log("time " + _identifier + " " + _watch.ElapsedMilliseconds + " ms " + string.Join(" ", data));
            }
        }
    }
}
