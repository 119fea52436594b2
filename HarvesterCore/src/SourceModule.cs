/*
 * Sends each written message to every registered sink module in registration order. The same
 * message instance is passed to all of them. Each sink then buffers it and starts its own
 * callback.
 */
using System.Collections.Generic;

namespace HarvesterCore
{
    public class SourceModule : Module
    {
        public DataHandlerInfo Info { get; }

        /// <summary>
        /// Filled by RegisterSuccessor, usually through PipelineBuilder; duplicates are kept.
        /// </summary>
        private List<SinkModule> Successors { get; }

        public SourceModule(string name, DataSource parent, int moduleNumber = 0)
        {
            Info = new DataHandlerInfo(name, moduleNumber, parent, this);
            Successors = new List<SinkModule>();
        }

        public void RegisterSuccessor(SinkModule successor)
        {
            Successors.Add(successor);
        }

        /// <summary>
        /// With no successors the message is dropped.
        /// </summary>
        private void BroadcastSingleMessage(DataMessage msg)
        {
            foreach (var successor in Successors)
            {
                successor.Receive(msg);
            }
        }

        public virtual void WriteData(DataMessage msg)
        {
            BroadcastSingleMessage(msg);
        }

        protected bool Equals(SourceModule other)
        {
            // The successor lists are compared by reference, so two modules are equal only when
            // they share one list.
            return Equals(Info, other.Info) && Equals(Successors, other.Successors);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SourceModule) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Info?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (Successors?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
