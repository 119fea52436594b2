/*
 * Turns a stream of input values into a moving average over a fixed number of the oldest buffered
 * messages. Once enough messages are buffered, each call sums the window, divides by its size and
 * takes one message off input 0. It then sends the average with the first message's origin and a
 * timestamp from the window's first message, its last message, or the midpoint between them.
 */
using System;
using System.Linq;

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
            // The window is the oldest `window` buffered values; until that many arrive, nothing is emitted.
            var buffered = GetInputEnumerator<TIn>(0).Take(window).ToList();
            if (buffered.Count < window)
                return;

            // The dynamic casts let one body add TIn values into a TOut total and divide it,
            // whatever numeric types the processor is built with.
            TOut avg = (dynamic)0;
            foreach (var t in buffered) 
            {
                avg += t.Value;
            }

            DataMessage first = buffered[0];
            DataMessage last = buffered[window - 1];

            // With an integer TOut the division truncates: a window of 3 holding 2, 4 and 7 sums
            // to 13 and gives 4.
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
            WriteDataToOutput(0, new DataMessage(avg, first.Origin, timestamp));
        }

        private static DateTime GetMeanTimestamp(DateTime a, DateTime b) 
        {
            // Halves the absolute gap and adds it to the earlier of the two times, so the midpoint
            // comes out the same in either argument order; for example, 10:00:00 and 10:00:04 give
            // 10:00:02.
            long diff = a.Subtract(b).Ticks;
            diff = Math.Abs(diff / 2);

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
