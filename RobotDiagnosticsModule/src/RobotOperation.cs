/*
 * Collects timestamped samples of one operation into named Deedle series, creating a builder for a
 * name on its first sample. Series are read back singly by name or all at once through
 * GetEnumerator, which lets foreach walk name–series pairs.
 */
using System;
using System.Collections.Generic;
using Deedle;

namespace RobotDiagnosticsModule
{
    
    public class RobotOperation<T>
    {
        public string Label { get; }

        private Dictionary<string, SeriesBuilder<DateTime, T>> timeseries { get; }

        public RobotOperation(string label = null)
        {
            this.timeseries = new Dictionary<string, SeriesBuilder<DateTime, T>>();
            Label = label;
        }

        public void Add(string name, DateTime acquisition, T sample)
        {
            if (!timeseries.ContainsKey(name))
            {
                var newBuilder = new SeriesBuilder<DateTime, T>();
                timeseries.Add(name, newBuilder);
            }
            var timeseriesBuilder = timeseries[name];
            timeseriesBuilder.Add(acquisition, sample);
        }

        public Series<DateTime, T> GetTimeseries(string name)
        {
            // An unknown name throws KeyNotFoundException from the dictionary.
            return timeseries[name].Series;
        }

        public Dictionary<string,Series<DateTime, T>>.Enumerator GetEnumerator()
        {
            // Builds a new dictionary of series on each call, so enumeration works on that
            // snapshot.
            var r = new Dictionary<string,Series<DateTime, T>>();
            foreach( var res in timeseries )
                r.Add(res.Key, res.Value.Series);
            return r.GetEnumerator();
        }
    }
}
