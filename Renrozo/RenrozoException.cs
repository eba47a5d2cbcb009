using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Security;

namespace Renrozo
{
    /// <summary>
    /// Custom Exception Class for Renrozo MSD Samples
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class RenrozoException : System.Exception
    {
        /// <summary>
        /// Used by the parameterless constructor so the exception never carries an empty message.
        /// </summary>
        private const string DefaultMessage = "General Error occurred";

        /// <summary>
        /// Creates a RenrozoException with the given serialization and streaming
        /// context as information about the exception.
        /// </summary>
        /// <param name="serializationInfo">Serialization Info with data about the exception</param>
        /// <param name="streamContext">Streaming context: source and destination for serialization</param>
        protected RenrozoException(SerializationInfo serializationInfo, StreamingContext streamContext) : base(serializationInfo, streamContext) {}

        /// <summary>
        /// Creates a RenrozoException with no specific exception message. The message
        /// is a default message specific to every implementation of this Exception.
        /// </summary>
        public RenrozoException() : base(DefaultMessage) { }

        /// <summary>
        /// Constructs a new RenrozoException instance with the specified error message
        /// and no inner exception.
        /// </summary>
        /// <param name="errorMessage">A String instance describing the error that occurred.</param>
        public RenrozoException(string errorMessage) : base(errorMessage) { }

        /// <summary>
        /// Constructs a new RenrozoException instance with the specified error message
        /// and the specified inner exception.
        /// </summary>
        /// <param name="errorMessage">A String instance describing the error that occurred.</param>
        /// <param name="baseException">An Exception instance that is the cause of the current Exception instance.</param>
        public RenrozoException(string errorMessage, Exception baseException) : base(errorMessage, baseException) { }
    }
}
