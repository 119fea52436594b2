/*
 * Defines a two-level exception hierarchy, where a catch for the base type also receives the
 * unknown-data-type case and a narrower catch can single that case out.
 */
using System;
using System.Runtime.Serialization;

namespace ProfinetIOCModule
{
    public class ProfinetException : Exception
    {
        public ProfinetException() : base() { }
        public ProfinetException(String message) : base(message) { }
        public ProfinetException(String message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Hands the serialized state to Exception so an instance can be rebuilt from serialized
        /// data.
        /// </summary>
        protected ProfinetException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class ProfinetUnknownDataTypeException : ProfinetException
    {
        public ProfinetUnknownDataTypeException() : base() { }
        public ProfinetUnknownDataTypeException(String message) : base(message) { }
        public ProfinetUnknownDataTypeException(String message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Same pattern as the base, so serialized subtype state survives deserialization.
        /// </summary>
        protected ProfinetUnknownDataTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
