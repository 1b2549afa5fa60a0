// Stands in for ApiException of the generated client of the cloud API (IO.Swagger.Client):
// thrown for an answer that is not 2xx (ErrorCode is its status) or when the service cannot be reached (ErrorCode 0).
using System;

namespace IO.Swagger.Client
{
    /// <summary>
    /// A failed call to the cloud API.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// Creates an exception with the given HTTP status code and message.
        /// </summary>
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Creates an exception with the given HTTP status code, message and cause.
        /// </summary>
        public ApiException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// HTTP status code of the answer, or 0 when no answer came.
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
