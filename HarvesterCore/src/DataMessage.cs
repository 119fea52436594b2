/*
 * Wraps one harvested value with its origin and capture time, records the value's runtime type,
 * and carries a mutable string property bag. A message is either valid, built from a value, or
 * invalid, carrying only origin and timestamp. The template constructor copies origin and
 * timestamp, so a derived value keeps its source's provenance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HarvesterCore
{
    /// <summary>
    /// Represents a container-agnostic message. Different implementations support different containers.
    /// </summary>
    public class DataMessage : IFormattable
    {
        public dynamic Value { get; }
        public DataHandlerInfo Origin { get; }
        public Type Type { get; }
        public DateTime Timestamp { get; }
        public bool Valid { get; }

        /// <summary>
        /// This is a public mutable field. The template constructor does not copy it, and equality
        /// and hashing ignore it.
        /// </summary>
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public DataMessage(object value, DataHandlerInfo origin, DateTime timestamp)
        {
            Origin = origin;
            // value.GetType() throws NullReferenceException for a null value, so a valid message
            // never holds null.
            Type = value.GetType();
            Timestamp = timestamp;
            Value = value;
            Valid = true;
        }

        /// <summary>
        /// Derives a message for a new value: origin and timestamp come from the template, and the
        /// type comes from the new value.
        /// </summary>
        public DataMessage(object value, DataMessage template)
        {
            Origin = template.Origin;
            Type = value.GetType();
            Timestamp = template.Timestamp;
            Value = value;
            Valid = true;
        }

        public DataMessage(DataHandlerInfo origin, DateTime timestamp)
        {
            Origin = origin;
            Type = null;
            Timestamp = timestamp;
            Value = null;
            Valid = false;
        }

        public static DataMessage GetInvalidMessage(DataHandlerInfo origin, DateTime timestamp)
        {
            return new DataMessage(origin, timestamp);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (!Valid)
            {
                // The timestamp prints hours down to microseconds only, so the date does not
                // appear in the text.
                return string.Format(formatProvider, "<Invalid message from {0} taken at {1}>", Origin,
                    Timestamp.ToString("HH:mm:ss.ffffff"));
            }
            return
                string.Format(formatProvider, "<({0}) {1} from {2} taken at {3}>", Type, Value, Origin,
                    Timestamp.ToString("HH:mm:ss.ffffff"));
        }

        protected bool Equals(DataMessage other)
        {
            // Type and Valid are not compared. Two invalid messages with the same origin and
            // timestamp are equal, because both Values are null.
            if (!Equals(Timestamp, other.Timestamp)) return false;
            if (!Equals(Origin, other.Origin)) return false;
            return Equals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Leaving Timestamp out of the hash is still consistent, because equal messages
                // share Value and Origin and therefore hash equally.
                var hashCode = 397 ^ (Value != null ? Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Origin != null ? Origin.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

}
