/*
 * Roots the harvester's own exception hierarchy, so one catch of this type covers both pipe and
 * storage errors. Its four constructors mirror those of Exception and add no state.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    /// <summary>
    /// Exceptions of this class and derivatives are intended to be used to signal internal exceptions 
    /// that need to be reported to the user and should not happen during runtime on a standard system.
    /// </summary>
    public class HarvesterException : Exception
    {
        public HarvesterException()
        {
        }

        public HarvesterException(string message) : base(message)
        {
        }

        public HarvesterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor lets the exception be rebuilt from SerializationInfo.
        /// </summary>
        protected HarvesterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
