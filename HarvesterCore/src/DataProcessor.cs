/*
 * Base for a pipeline stage that both consumes and emits messages. Each input module is registered
 * by number and gets OnNewData as its arrival callback. OnNewData holds a per-instance lock and
 * calls the subclass's ProcessData only once every input reports data, so a processor with several
 * inputs waits for all of them. Subclasses read through the input helpers, push results through
 * WriteDataToOutput, and chain further stages through RegisterSuccessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HarvesterCore
{
    /// <summary>
    /// Represents a data processor that processes data.
    /// Implies event callbacks that can be overridden to implement custom behaviour.
    /// </summary>
    public abstract class DataProcessor : DataSource, DataHandler, DataSink, IFormattable
    {
        /// <summary>
        /// Makes calls through the base OnNewData run one at a time per processor, whichever thread
        /// delivers the data.
        /// </summary>
        object onNewDataLock = new object();
        public DataHandlerInfo Info { get; }

        protected Dictionary<int, SourceModule> SourceModules { get; }
        protected Dictionary<int, SinkModule> SinkModules { get; }

        protected DataProcessor(string name, int id)
        {
            Info = new DataHandlerInfo(name, id, this);
            SourceModules = new Dictionary<int, SourceModule>();
            SinkModules = new Dictionary<int, SinkModule>();
        }

        /// <summary>
        /// Returns the input module registered under the given number.
        /// </summary>
        /// <param name="num">The number of the input module.</param>
        /// <returns>The input module.</returns>
        public SinkModule GetInput(int num)
        {
            // Throws KeyNotFoundException for an unregistered number. Keys are each module's
            // Info.Number, not its registration position.
            return SinkModules[num];
        }

        /// <summary>
        /// Returns the output module registered under the given number.
        /// </summary>
        /// <param name="num">The number of the output module.</param>
        /// <returns>The output module.</returns>
        public SourceModule GetOutput(int num)
        {
            return SourceModules[num];
        }

        protected int GetNumInputs()
        {
            return SinkModules.Count;
        }

        protected int GetNumOutputs()
        {
            return SourceModules.Count;
        }

        protected bool InputEmpty(int num)
        {
            return !SinkModules[num].GetBufferEnumerator().Any();
        }

        protected DataMessage GetDataFromInput(int num)
        {
            return SinkModules[num].GetData();
        }

        protected IEnumerable<DataMessage> GetInputEnumerator<TContents>(int num)
        {
            // TContents is not used; this overload returns the same enumeration as the plain one.
            return SinkModules[num].GetBufferEnumerator();
        }

        protected IEnumerable<DataMessage> GetInputEnumerator(int num)
        {
            return SinkModules[num].GetBufferEnumerator();
        }

        protected void WriteDataToOutput(int num, DataMessage msg)
        {
            // Throws KeyNotFoundException if no output was registered under num.
            SourceModules[num].WriteData(msg);
        }

        protected void RegisterInputModule(SinkModule m)
        {
            // Dictionary.Add throws ArgumentException if another input already uses this number,
            // so input numbers must be unique within a processor.
            SinkModules.Add(m.Info.Number, m);
            // This callback is what drives processing; an input that is not registered here never
            // triggers OnNewData.
            m.RegisterIncomingDataCallback(OnNewData);
        }

        protected void RegisterOutputModule(SourceModule m)
        {
            // A duplicate output number throws ArgumentException here too.
            SourceModules.Add(m.Info.Number, m);
        }

        /// <summary>
        /// Register the next pipeline module and return a pipeline builder.
        /// </summary>
        /// <param name="successor">The next pipeline module.</param>
        public PipelineBuilder RegisterSuccessor(DataSink successor)
        {
            return new PipelineBuilder(this, successor);
        }

        protected virtual void OnNewData(SinkModule module)
        {
            lock (onNewDataLock)
            {
                // Nothing is taken from the inputs before this early return, so a later arrival
                // can complete the set. For example, with inputs 0 and 1, data on 0 alone returns
                // here, then data on 1 calls ProcessData with module 1.
                if (!IncomingDataReady())
                {
                    return;
                }
                ProcessData(module);
            }
        }

        protected virtual bool IncomingDataReady()
        {
            foreach (var kvp in SinkModules)
            {
                // With no inputs registered the loop never runs, and the method returns true.
                if (!kvp.Value.HasData()) return false;
            }
            return true;
        }

        //These functions should change for each implementation of data source and data handler
        protected abstract void ProcessData(SinkModule module);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format arguments are ignored; Info is inserted through its own IFormattable
            // ToString.
            return $"{GetType()} {Info}";
        }

        /* Equality Interface */

        protected bool Equals(DataProcessor other)
        {
            // As in DataGenerator, the module tables compare by reference, not by contents.
            return Equals(Info, other.Info) && Equals(SourceModules, other.SourceModules) && Equals(SinkModules, other.SinkModules);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataProcessor) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Info != null ? Info.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (SourceModules != null ? SourceModules.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SinkModules != null ? SinkModules.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
