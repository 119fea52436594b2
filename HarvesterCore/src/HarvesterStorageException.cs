/*
 * Derives from HarvesterException without adding state, so storage failures can be caught
 * separately from pipe failures. Each constructor only forwards to the base.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    public class HarvesterStorageException : HarvesterException
    {
        public HarvesterStorageException()
        {
        }

        public HarvesterStorageException(string message) : base(message)
        {
        }

        public HarvesterStorageException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HarvesterStorageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
