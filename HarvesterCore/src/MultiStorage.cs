/*
 * Combines one queued message from each input of a group into a StorageRecord. Each input group
 * holds a fixed set of sink inputs, the output names for the record, and the position of the input
 * whose message supplies the record's timestamp and origin. Whenever any input gets data, every
 * group whose inputs all hold a message takes one message from each input, builds a record and
 * queues it. Registered listeners are then told once, and they pull records with GetOutput.
 * Outputs must be created before CreateInputGroup runs, because the group's names are read from
 * the outputs that exist at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace HarvesterCore
{
    public class MultiStorage: Storage
    {
        /// <summary>
        /// Reads a fixed, ordered list of inputs together and turns one message from each into a
        /// single record.
        /// </summary>
        protected class InputGroup
        {
            /// <summary>
            /// Position in the group's own input list, not a storage input number; if no position
            /// matches, the record keeps the current UTC time and a null origin.
            /// </summary>
            private readonly int primarySourceInput;
            private readonly List<SinkModule> IOmap;
            private readonly string[] names;

            public InputGroup(SinkModule[] inputs, string[] outputNames, int primarySourceInput)
            {
                this.primarySourceInput = primarySourceInput;
                IOmap = new List<SinkModule>();
                // Value i is stored under names[i], so there must be at least as many distinct
                // names as inputs.
                names = outputNames;

                foreach (var m in inputs)
                {
                    IOmap.Add(m);
                }
            }

            /// <summary>
            /// A group with no inputs counts as ready at once and yields empty records.
            /// </summary>
            public bool OutputDataReady()
            {
                foreach (var m in IOmap)
                {
                    if (!m.HasData()) return false;
                }

                return true;
            }

            public StorageRecord GetData()
            {
                if (!OutputDataReady()) throw new HarvesterStorageOutputNotReadyException();

                var outData = new object[IOmap.Count];
                var timestamp = DateTime.UtcNow;
                DataHandlerInfo origin = null;
                var outprops = new Dictionary<string, string>();

                var outputCnt = 0;

                // Messages are taken in group order, so value i always comes from input i of the
                // group.
                for (int i = 0; i < IOmap.Count; i++)
                {
                    var cmod = IOmap[i];
                    var msg = cmod.GetData();
                    outData[outputCnt] = msg.Value;
                    if (i == primarySourceInput)
                    {
                        timestamp = msg.Timestamp;
                        origin = msg.Origin;
                    }

                    // Property keys must be distinct across the group's messages; Dictionary.Add
                    // throws ArgumentException on a repeated key.
                    foreach (var p in msg.Properties) outprops.Add(p.Key, p.Value);

                    outputCnt += 1;
                }

                return new StorageRecord(timestamp, origin, outData, names, outprops);
            }
        }

        private List<InputGroup> inputGroup;
        private readonly Queue<StorageRecord> output;

        public MultiStorage(string name, int id): base(name, id)
        {
            inputGroup = new List<InputGroup>();
            output = new Queue<StorageRecord>();
        }

        /// <summary>
        /// inputs are storage input numbers, and timestampSourceInput indexes that array: for
        /// inputs {3, 5} and timestampSourceInput 1, input 5 supplies the timestamp and origin.
        /// </summary>
        public void CreateInputGroup(int[] inputs, int groupNum, int timestampSourceInput)
        {
            var groupInputs = new SinkModule[inputs.Length];

            for (int i = 0; i < inputs.Length; i++)
            {
                groupInputs[i] = GetInput(inputs[i]);
            }

            var names = new string[inputs.Length];
            var cnt = 0;
            // Names come from the created outputs in dictionary order, paired by position with the
            // group's inputs; outputs past the group's last input are not named.
            foreach (var d in DatabaseInputModules.Values.Take(inputs.Length))
            {
                names[cnt] = d.Name;
                cnt++;
            }
            
            inputGroup.Add(new InputGroup(groupInputs, names, timestampSourceInput));
        }

        /// <summary>
        /// The argument is not used; every group is checked, and each ready group yields one record
        /// per call even when more messages are queued.
        /// </summary>
        protected override void OnNewData(SinkModule module)
        {
            var outputready = false;
            foreach (var grp in inputGroup)
            {
                if (!grp.OutputDataReady()) continue;
                output.Enqueue(grp.GetData());
                outputready = true;
            }

            // Listeners are notified once per call, however many records were queued.
            if (outputready)
            {
                OnDataReady();
            }

        }

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException when empty, so check OutputDataReady
        /// first.
        /// </summary>
        public override StorageRecord GetOutput()
        {
            return output.Dequeue();
        }

        public override bool OutputDataReady()
        {
            return output.Count > 0;
        }
    }
}
