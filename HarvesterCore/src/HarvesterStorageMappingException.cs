/*
 * Specializes HarvesterStorageException without adding state, so general storage handlers catch it
 * too. Each constructor forwards its message, inner exception or serialization data unchanged to
 * the base.
 */
using System;
using System.Runtime.Serialization;

namespace HarvesterCore
{
    /// <summary>
    /// Exception is thrown when a storage module cannot locate a certain file that it has been asked to read. For different causes, please
    /// see the child classes of this.
    /// </summary>
    public class HarvesterStorageMappingException : HarvesterStorageException
    {
        public HarvesterStorageMappingException()
        {
        }

        public HarvesterStorageMappingException(string message) : base(message)
        {
        }

        public HarvesterStorageMappingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HarvesterStorageMappingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
