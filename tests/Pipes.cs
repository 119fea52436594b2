// Test helpers: a source whose outputs the test writes to, and a sink that collects what each of
// its inputs receives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HarvesterCore;

namespace Tests
{
    /// <summary>
    /// Outputs are named src-0, src-1 and so on; tests check these names as origins and timeseries
    /// keys.
    /// </summary>
    public class TestSource : DataGenerator
    {
        public TestSource(int outputs) : base("test-source", 900)
        {
            for (var i = 0; i < outputs; i++) addOutput("src-" + i);
        }

        public void Send(int output, object value)
        {
            // Wraps a raw value in a message stamped with that output's Info and the current UTC
            // time, so receivers see the output as its origin.
            Send(output, new DataMessage(value, GetOutput(output).Info, DateTime.UtcNow));
        }

        public void Send(int output, DataMessage message)
        {
            GetOutput(output).WriteData(message);
        }
    }

    /// <summary>
    /// Keeps one SinkModule and one blocking queue per input index, filled by that module's
    /// callback.
    /// </summary>
    public class Collector : DataSink
    {
        private readonly Dictionary<int, SinkModule> inputs = new Dictionary<int, SinkModule>();
        private readonly Dictionary<int, BlockingCollection<DataMessage>> received = new Dictionary<int, BlockingCollection<DataMessage>>();

        public DataHandlerInfo Info { get; }

        public Collector(int numInputs)
        {
            Info = new DataHandlerInfo("collector", 999, this);
            for (var i = 0; i < numInputs; i++)
            {
                var queue = new BlockingCollection<DataMessage>();
                var module = new SinkModule("col-" + i, this, i);
                // Queues the message carried by the incoming item, keeping the order of arrival on
                // that input.
                module.RegisterIncomingDataCallback(m => { lock (queue) queue.Add(m.GetData()); });
                inputs.Add(i, module);
                received.Add(i, queue);
            }
        }

        public SinkModule GetInput(int num)
        {
            return inputs[num];
        }

        /// <summary>
        /// Waits up to the timeout and fails the test with the input number if nothing came.
        /// </summary>
        public DataMessage Take(int input, int timeoutMs = 10000)
        {
            Xunit.Assert.True(received[input].TryTake(out var message, timeoutMs), $"nothing arrived on input {input}");
            return message;
        }

        /// <summary>
        /// Returns true when nothing arrives within waitMs; a message that does arrive is consumed,
        /// so a later Take will not see it.
        /// </summary>
        public bool Empty(int input, int waitMs = 300)
        {
            return !received[input].TryTake(out _, waitMs);
        }
    }
}
