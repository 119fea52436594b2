/*
 * Holds the identity of a pipeline participant: a name, a number, the owning handler and, for
 * modules only, the module itself. A null Module marks the block as describing a handler, and a
 * non-null one marks a module. Equality and hashing take Handler and Module by reference and Name
 * and Number by value, so the block can key hash collections consistently.
 */
using System;
using System.Runtime.CompilerServices;

namespace HarvesterCore
{
    /// <summary>
    /// Contains information about the parent of a module.
    /// </summary>
    public class DataHandlerInfo : IFormattable
    {
        /// <summary>
        /// Device/module ID.
        /// </summary>
        public int Number { get; }

        /// <summary>
        /// ToString reads Handler.Info.Number, so Handler must be non-null before the block is
        /// formatted.
        /// </summary>
        public DataHandler Handler { get; }

        /// <summary>
        /// Module. Only set for modules (see IsModule()).
        /// </summary>
        public Module Module { get; }

        /// <summary>
        /// Name of the device/module
        /// </summary>
        public string Name { get; }

        public DataHandlerInfo(string name, int id, DataHandler handler, Module module)
        {
            Name = name;
            Handler = handler;
            Module = module;
            Number = id;
        }

        /// <summary>
        /// Leaving Module null here is what makes IsDataHandler return true for handler-level
        /// blocks.
        /// </summary>
        public DataHandlerInfo(string name, int id, DataHandler handler)
        {
            Name = name;
            Handler = handler;
            Number = id;
            Module = null;
        }

        /// <summary>
        /// Returns whether the information block belongs to a device
        /// </summary>
        /// <returns>True if device, false otherwise</returns>
        public bool IsDataHandler()
        {
            return Module == null;
        }

        /// <summary>
        /// Returns whether the information block belongs to a module
        /// </summary>
        /// <returns>True if module, false otherwise</returns>
        public bool IsModule()
        {
            return !IsDataHandler();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format and provider are ignored. A handler-level block prints Mod: 0, which
            // looks the same as a module numbered 0.
            return $"(Name: {Name}, Dev: {Handler.Info.Number}, Mod: {Module?.Info.Number ?? 0})";
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataHandlerInfo) obj);
        }

        protected bool Equals(DataHandlerInfo other)
        {
            // Handler is typed as an interface, so == compares references: two blocks naming
            // different handler objects never match, even with equal names and numbers.
            return Handler == other.Handler && Number == other.Number && Module == other.Module && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // RuntimeHelpers.GetHashCode gives the identity hash, which matches the reference
                // comparison in Equals even when the handler overrides GetHashCode.
                var hashCode = Handler != null ? RuntimeHelpers.GetHashCode(Handler) : 0;
                hashCode = (hashCode * 397) ^ (Module != null ? RuntimeHelpers.GetHashCode(Module) : 0);
                hashCode = (hashCode * 397) ^ Number;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
