/*
 * Groups the pipeline errors under HarvesterException, so callers can catch pipe failures apart
 * from storage ones. Each constructor only forwards its arguments to the base.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    /// <summary>
    /// Signals errors that have something to do with the pipes.
    /// See child classes.
    /// </summary>
    public class HarvesterPipeException : HarvesterException
    {
        public HarvesterPipeException()
        {
        }

        public HarvesterPipeException(string message) : base(message)
        {
        }

        public HarvesterPipeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HarvesterPipeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
