/*
 * Defines StorageRecord, a set of named values with a timestamp, an origin and merged properties.
 * Also defines the abstract Storage base for sinks that gather input into such records. Storage
 * numbers inputs and outputs from zero in creation order and routes every input's arrival callback
 * to OnNewData. Subclasses call OnDataReady when a record can be built, and the registered
 * callbacks then pull it through GetOutput.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HarvesterCore
{
    public class StorageRecord : IFormattable
    {
        public Dictionary<string, object> Items { get; }
        public string[] Names { get; }
        public DateTime Timestamp { get; }
        public DataHandlerInfo Origin { get; }
        public Dictionary<string, string> Properties { get; }

        /// <summary>
        /// Pairs items[i] with names[i]; names must be unique and at least as long as items, or
        /// Dictionary.Add or the index throws.
        /// </summary>
        public StorageRecord(DateTime timestamp, DataHandlerInfo origin,
            object[] items, string[] names, Dictionary<string, string> properties)
        {
            Items = new Dictionary<string, object>();

            for (var i = 0; i < items.Length; i++)
            {
                Items.Add(names[i], items[i]);
            }

            Names = names;
            Timestamp = timestamp;
            Origin = origin;
            Properties = properties;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key and NullReferenceException when the
        /// stored value is null.
        /// </summary>
        public Type GetType(string key)
        {
            return Items[key].GetType();
        }

        /// <summary>
        /// A boxed value unboxes only to its exact type, so a stored int read as long throws
        /// InvalidCastException.
        /// </summary>
        public T GetTypedData<T>(string key)
        {
            return (T) Items[key];
        }


        /// <summary>
        /// format and formatProvider are not used; the output is the timestamp in brackets followed
        /// by one entry per item.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var output = "";
            output += $"[{Timestamp}] ";

            foreach (KeyValuePair<string, object> kvp in Items)
            {
                output += $"{kvp.Value?.GetType()}({kvp}) ";
            }

            return output;
        }
    }

    public abstract class Storage : DataSink
    {
        /// <summary>
        /// Output buffers made by CreateOutput, keyed by creation number.
        /// </summary>
        protected Dictionary<int, DatabaseBuffer> DatabaseInputModules { get; }
        protected Dictionary<int, SinkModule> InputModules { get; }

        public DataHandlerInfo Info { get; }

        public delegate void OutputReadyCbk(Storage stg);

        protected event OutputReadyCbk OutputRdyCbk;

        protected Storage(string name, int id)
        {
            InputModules = new Dictionary<int, SinkModule>();
            DatabaseInputModules = new Dictionary<int, DatabaseBuffer>();
            Info = new DataHandlerInfo(name, id, this);
        }

        public SinkModule GetInput(int num)
        {
            return InputModules[num];
        }

        /// <summary>
        /// The number is the current count, so the third input created gets 2; numbers stay dense
        /// only because nothing is removed.
        /// </summary>
        public int CreateInput(string name)
        {
            var inputNum = InputModules.Count;
            var newInputModule = new SinkModule(name, this, inputNum);
            // Each message arriving on this input leads to a call to OnNewData with the input
            // module.
            newInputModule.RegisterIncomingDataCallback(OnNewData);
            InputModules.Add(inputNum, newInputModule);
            return inputNum;
        }

        /// <summary>
        /// The type is only stored as ContentType on the buffer.
        /// </summary>
        public int CreateOutput(Type type, string name)
        {
            var outputNum = DatabaseInputModules.Count;
            DatabaseInputModules.Add(outputNum,
                new DatabaseBuffer(type, name, new DataHandlerInfo($"{name}-stg-out", outputNum, this)));
            return outputNum;
        }

        /// <summary>
        /// Callbacks are multicast, so registering the same callback twice invokes it twice.
        /// </summary>
        public void RegisterOutputReadyCbk(OutputReadyCbk cbk)
        {
            OutputRdyCbk += cbk;
        }

        /// <summary>
        /// With no callbacks registered the event is null and nothing happens.
        /// </summary>
        protected void OnDataReady()
        {
            OutputRdyCbk?.Invoke(this);
        }

        protected abstract void OnNewData(SinkModule module);

        public abstract StorageRecord GetOutput();

        public abstract bool OutputDataReady();
        
        /// <summary>
        /// One FIFO of messages per storage output, with the output's name and expected content
        /// type.
        /// </summary>
        protected class DatabaseBuffer : Queue<DataMessage>, Module
        {
            public readonly string Name;
            public DataHandlerInfo Info { get; }

            public Type ContentType { get; }

            public DatabaseBuffer(Type type, string name, DataHandlerInfo info)
            {
                Name = name;
                ContentType = type;
                Info = info;
            }
        }
    }
}
