/*
 * Implements a pipeline head that only emits data. It carries its own identity block and a table
 * of numbered output modules. It hands itself to a PipelineBuilder when a successor is attached.
 * Subclasses add outputs through addOutput, and callers look them up by number through GetOutput.
 */
using System.Collections.Generic;

namespace HarvesterCore
{
    /// <summary>
    /// Provides a default implementation of a generic data generator
    /// </summary>
    public class DataGenerator : DataSource, DataHandler
    {
        public DataHandlerInfo Info { get; }

        protected Dictionary<int, SourceModule> SourceModules { get; }

        public DataGenerator(string name, int id)
        {
            Info = new DataHandlerInfo(name, id, this);
            SourceModules = new Dictionary<int, SourceModule>();
        }

        /// <summary>
        /// Returns the output module registered under the given number.
        /// </summary>
        /// <param name="num">The number of the output module.</param>
        /// <returns>The output module.</returns>
        public SourceModule GetOutput(int num)
        {
            // Throws KeyNotFoundException for a number that was never added.
            return SourceModules[num];
        }

        protected int addOutput(string name)
        {
            // Numbers are assigned from the running count, so the first output added is 0 and the
            // second is 1, as long as outputs are only added here.
            var id = SourceModules.Count;
            var module = new SourceModule(name, this, id);
            SourceModules.Add(id, module);
            return id;
        }

        /// <summary>
        /// Register the next pipeline module and return a pipeline builder.
        /// </summary>
        /// <param name="successor">The next pipeline module.</param>
        public PipelineBuilder RegisterSuccessor(DataSink successor)
        {
            return new PipelineBuilder(this, successor);
        }

        /* Equality Interface */

        protected bool Equals(DataGenerator other)
        {
            // Dictionary does not override Equals, so the module tables match only when they are
            // the same object. Info also compares its Handler by reference, and each generator's
            // Info points back to itself, so in practice only the same instance compares equal.
            return Equals(Info, other.Info) && Equals(SourceModules, other.SourceModules);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataGenerator) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Info != null ? Info.GetHashCode() : 0;
                // The multiply-and-xor mixes the two hashes; unchecked lets the product wrap on
                // overflow instead of throwing.
                hashCode = (hashCode * 397) ^ (SourceModules != null ? SourceModules.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

}
