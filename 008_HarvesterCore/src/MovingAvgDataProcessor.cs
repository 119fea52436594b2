using System;

namespace HarvesterCore
{
    public class MovingAvgDataProcessor<TIn, TOut> : DataProcessor
    {
        public enum SampleTime { First, Mean, Last };
        
        private readonly int window;
        private readonly SampleTime sampleTime;

        public MovingAvgDataProcessor(string name, int id, int window, SampleTime s) : base(name, id) 
        {
            this.window = window;
            this.sampleTime = s;
            RegisterInputModule(new SinkModule("in", this, 0));
            RegisterOutputModule(new SourceModule("out", this, 0));
        }

        protected override void ProcessData(SinkModule module) 
        {
            TOut avg = (dynamic)0;

            DataMessage first = null;
            DataMessage last = null;

            int size = 0;
            foreach (var t in GetInputEnumerator<TIn>(0)) 
            {
                avg += t.Value;
                size += 1;
                
                if (size == 1) 
                    first = t;
                else if (size >= window) 
                {
                    last = t;
                    break;
                }
            }

            avg = (dynamic)avg / window;

            DateTime timestamp;
            switch(sampleTime) 
            {
                case SampleTime.First:
                    timestamp = first.Timestamp;
                    break;
                case SampleTime.Last:
                    timestamp = last.Timestamp;
                    break;
                case SampleTime.Mean:
                default:
                    timestamp = GetMeanTimestamp(first.Timestamp, last.Timestamp);
                    break;
            }

            GetDataFromInput(0);
            var newframe = new DataMessage(avg, first);

            WriteDataToOutput(0, newframe);
        }

        private static DateTime GetMeanTimestamp(DateTime a, DateTime b) 
        {
            long diff = a.Subtract(b).Ticks;
            diff = Math.Abs(diff / 2);

            var ts = TimeSpan.FromTicks(diff);
            if (b.CompareTo(a) < 0) 
            {
                return b.AddTicks(diff);
            }
            else 
            {
                return a.AddTicks(diff);
            }
        }
    }
}
