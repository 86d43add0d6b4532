using System;

namespace Common.Utils
{
    /// <summary>
    /// Defines the exception that is thrown when a <see cref="System.Security.SecureString"/> conversion fails.
    /// </summary>
    public class SecureStringConversionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the SecureStringConversionException class.
        /// </summary>
        public SecureStringConversionException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SecureStringConversionException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SecureStringConversionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SecureStringConversionException class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference
        /// if no inner exception is specified.</param>
        public SecureStringConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
