/*
 * Sits under HarvesterPipeException, so handlers for pipe errors also catch it, and handlers for
 * HarvesterException catch it above that. It adds no state, and every constructor passes its
 * arguments straight to the base.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    /// <summary>
    /// This exception is thrown when the pipeline structure is wrong (e.g. a buffer module was
    /// put before a data source).
    /// </summary>
    public class HarvesterPipeStructureException : HarvesterPipeException
    {
        public HarvesterPipeStructureException()
        {
        }

        public HarvesterPipeStructureException(string message) : base(message)
        {
        }

        public HarvesterPipeStructureException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HarvesterPipeStructureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
