/*
 * Receives messages for a sink and buffers them in a concurrent queue. For each message it starts
 * a Task that runs the registered callback with this module. Handlers therefore run on thread-pool
 * threads and can overlap or finish out of order. Consumers take messages with GetData.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HarvesterCore
{
    public class SinkModule : Module
    {
        /// <summary>
        /// FIFO buffer shared between the sender's thread and the callback tasks.
        /// </summary>
        private ConcurrentQueue<DataMessage> incomingMessages;
        private IncomingDataCallback inDataCbk;

        public delegate void IncomingDataCallback(SinkModule m);

        public DataHandlerInfo Info { get; }

        public SinkModule(string name, DataSink parent, int moduleNumber = 0)
        {
            Info = new DataHandlerInfo(name, moduleNumber, parent, this);
            incomingMessages = new ConcurrentQueue<DataMessage>();
        }

        public void Receive(DataMessage msg)
        {
            incomingMessages.Enqueue(msg);

            // Messages received before a callback is registered are buffered but never trigger a
            // callback.
            if (inDataCbk != null)
            {
                var task = new Task(() => { inDataCbk(this); });
                task.Start();
            }
        }

        /// <summary>
        /// Hands out the live queue; each enumeration is a ConcurrentQueue snapshot and removes
        /// nothing.
        /// </summary>
        public IEnumerable<DataMessage> GetBufferEnumerator()
        {
            return incomingMessages;
        }

        /// <summary>
        /// Throws HarvesterPipeException when the queue is empty, including when another task took
        /// the last message after HasData returned true.
        /// </summary>
        public DataMessage GetData()
        {
            var res = incomingMessages.TryDequeue(out var outdata);

            if (!res) throw new HarvesterPipeException("Couldn't dequeue.");

            return outdata;
        }

        public bool HasData()
        {
            return incomingMessages.Count > 0;
        }

        /// <summary>
        /// Replaces any earlier callback; only one is held.
        /// </summary>
        public void RegisterIncomingDataCallback(IncomingDataCallback cbk)
        {
            inDataCbk = cbk;
        }

        protected bool Equals(SinkModule other)
        {
            // The queue is compared by reference and each module creates its own, so in practice
            // only the same instance is equal.
            return Equals(incomingMessages, other.incomingMessages) && Equals(Info, other.Info);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SinkModule) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = incomingMessages?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (Info?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
