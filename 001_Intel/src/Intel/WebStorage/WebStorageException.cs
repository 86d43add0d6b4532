/*
 * Defines the exception types that the WebStorage settings code throws;
 * WebStorageConnectionException derives from WebStorageException, so a catch for the base type
 * handles both.
 */
using System;

namespace Intel.WebStorage
{
    public class WebStorageException : Exception
    {
        public WebStorageException(string message) : base(message)
        {
            // This is intentional
        }

        /// <summary>
        /// Keeps the underlying exception as InnerException, so a caller wrapping a failure can
        /// preserve its cause.
        /// </summary>
        public WebStorageException(string message, Exception inner) : base(message, inner)
        {
            // This is intentional
        }
    }

    public class WebStorageConnectionException : WebStorageException
    {
        public WebStorageConnectionException(string message) : base(message)
        {
            // This is intentional
        }

        public WebStorageConnectionException(string message, Exception inner) : base(message, inner)
        {
            // This is intentional
        }
    }
}
