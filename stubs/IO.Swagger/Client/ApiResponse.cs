// Stands in for ApiResponse<T> of the generated client of the cloud API (IO.Swagger.Client):
// the status code and the decoded body of a successful call.
namespace IO.Swagger.Client
{
    /// <summary>
    /// A successful answer of the cloud API.
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// Creates a response with the given status code and data.
        /// </summary>
        public ApiResponse(int statusCode, T data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        /// <summary>
        /// HTTP status code of the answer.
        /// </summary>
        public int StatusCode { get; private set; }

        /// <summary>
        /// The decoded body of the answer.
        /// </summary>
        public T Data { get; private set; }
    }
}
