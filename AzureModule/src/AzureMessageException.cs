/*
 * Every constructor forwards unchanged to Exception, so this internal type adds no state, only a
 * distinct type for callers to catch.
 */
using System;

namespace AzureModule
{
    class AzureMessageException : Exception
    {
        public AzureMessageException() { }
        public AzureMessageException(string message) : base(message) { }
        public AzureMessageException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// The runtime calls this constructor to rebuild the exception during deserialization.
        /// </summary>
        protected AzureMessageException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
