/*
 * Moves each incoming message from its input into the output buffer mapped to that input.
 * Listeners are told whenever every output buffer holds at least one message. GetOutput then takes
 * one message from every buffer, in dictionary order, and builds a record. The record's timestamp
 * and origin come from the output numbered primarySourceInput. Inputs must be mapped with
 * MapInputOutput before data arrives.
 */
using System;
using System.Collections.Generic;

namespace HarvesterCore
{
    public class SingleStorage : Storage
    {
        private Dictionary<SinkModule, DatabaseBuffer> IOMap { get; }
        /// <summary>
        /// An output number, used to index DatabaseInputModules.
        /// </summary>
        private readonly int primarySourceInput;

        public SingleStorage(string name, int id, int primarySourceInput) : base(name, id)
        {
            IOMap = new Dictionary<SinkModule, DatabaseBuffer>();
            this.primarySourceInput = primarySourceInput;
        }

        /// <summary>
        /// Each input maps to exactly one output, while several inputs may feed the same output;
        /// unknown numbers throw KeyNotFoundException.
        /// </summary>
        public void MapInputOutput(int input, int output)
        {
            var i = InputModules[input];
            var o = DatabaseInputModules[output];

            if (!IOMap.ContainsKey(i))
                IOMap.Add(i, o);
            else
                throw new HarvesterStorageMappingException("IO Map already exists");
        }

        protected override void OnNewData(SinkModule module)
        {
            // The message is taken off the input before the mapping is looked up, so an unmapped
            // input loses it when the next line throws KeyNotFoundException.
            var rdata = module.GetData();

            var outputmod = IOMap[module];
            outputmod.Enqueue(rdata);

            if (OutputDataReady()) OnDataReady();
        }

        /// <summary>
        /// With no outputs created this returns true.
        /// </summary>
        public override bool OutputDataReady()
        {
            foreach (var m in DatabaseInputModules.Values)
                if (m.Count < 1)
                    return false;

            return true;
        }

        public override StorageRecord GetOutput()
        {
            // Locking the dictionary makes concurrent GetOutput calls take their messages one
            // whole record at a time.
            lock (DatabaseInputModules)
            {
                if (!OutputDataReady()) throw new HarvesterStorageOutputNotReadyException();

                var outputData = new object[DatabaseInputModules.Count];
                var outputNames = new string[DatabaseInputModules.Count];
                var outputProps = new Dictionary<string, string>();

                // Peek rather than Dequeue, because this message is dequeued again in the loop
                // below with the others.
                var timestampSourceMsg = DatabaseInputModules[primarySourceInput].Peek();

                var timestamp = timestampSourceMsg.Timestamp;
                var origin = timestampSourceMsg.Origin;

                var outputCount = 0;
                foreach (var m in DatabaseInputModules.Values)
                {
                    var cur = m.Dequeue();
                    outputData[outputCount] = cur.Value;
                    outputNames[outputCount] = m.Name;

                    // Repeated property keys across buffers make Dictionary.Add throw
                    // ArgumentException.
                    foreach (var kp in cur.Properties) outputProps.Add(kp.Key, kp.Value);

                    outputCount++;
                }

                return new StorageRecord(timestamp, origin, outputData, outputNames, outputProps);
            }
        }
    }
}
