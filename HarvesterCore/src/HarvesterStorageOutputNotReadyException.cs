/*
 * A storage error type that adds no state and is catchable as HarvesterStorageException. Each
 * constructor forwards its arguments to the base.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    public class HarvesterStorageOutputNotReadyException : HarvesterStorageException
    {
        public HarvesterStorageOutputNotReadyException()
        {
        }

        public HarvesterStorageOutputNotReadyException(string message) : base(message)
        {
        }

        public HarvesterStorageOutputNotReadyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HarvesterStorageOutputNotReadyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
