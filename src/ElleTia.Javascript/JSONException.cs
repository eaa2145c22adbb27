namespace ElleTia.Javascript
{
    using System;

    /// <summary>
    /// The exception thrown by JSON, and built back from the error object that a JSON holds.
    /// </summary>
    public class JSONException : Exception
    {
        /// <summary>
        /// Create a JSON exception with a message.
        /// </summary>
        /// <param name="message">The message of the exception</param>
        public JSONException(String message) : base(message)
        {
        }

        /// <summary>
        /// Create a JSON exception with a message and the exception that caused it.
        /// </summary>
        /// <param name="message">The message of the exception</param>
        /// <param name="inner">The exception that caused this one</param>
        public JSONException(String message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Create a JSON exception from an error object, as written by new JSON(Exception): its "message" becomes the message,
        /// and an error object in its "cause" becomes the inner exception.
        /// </summary>
        /// <param name="error">The error object</param>
        public JSONException(JSON error) : base(error["message"].String, error["cause"].HasErrors() ? new JSONException(error["cause"]["error"]) : null)
        {
        }
    }
}
