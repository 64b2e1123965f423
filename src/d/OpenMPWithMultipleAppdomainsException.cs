/*
 * Serializable exception type that carries no data beyond what Exception already holds.
 */
using System;

namespace d
{

    [System.Serializable()]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        public OpenMPWithMultipleAppdomainsException() : base()
        {
        }

    }
}
