// Stands in for Configuration of the generated client of the cloud API (IO.Swagger.Client):
// the base address, the API keys and the default headers that every request of an Api class uses.
using System.Collections.Generic;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Settings shared by the Api classes built with it. They are read on every request, so a key
    /// or header set later reaches the next request.
    /// </summary>
    public class Configuration
    {
        private readonly Dictionary<string, string> _defaultHeaders = new Dictionary<string, string>();

        /// <summary>
        /// Creates a configuration with no keys and no default headers.
        /// </summary>
        public Configuration()
        {
            BasePath = "http://127.0.0.1";
            ApiKey = new Dictionary<string, string>();
        }

        /// <summary>
        /// Address of the service; request paths are appended to it.
        /// </summary>
        public string BasePath { get; set; }

        /// <summary>
        /// API keys by header name. A non-empty entry "X-API-KEY" is sent as the X-API-KEY header.
        /// </summary>
        public IDictionary<string, string> ApiKey { get; set; }

        /// <summary>
        /// Adds (or replaces) a header sent with every request made with this configuration.
        /// </summary>
        public void AddDefaultHeader(string key, string value)
        {
            lock (_defaultHeaders)
            {
                _defaultHeaders[key] = value;
            }
        }

        /// <summary>
        /// Copy of the default headers, taken when a request is built.
        /// </summary>
        internal List<KeyValuePair<string, string>> GetDefaultHeaders()
        {
            lock (_defaultHeaders)
            {
                return new List<KeyValuePair<string, string>>(_defaultHeaders);
            }
        }
    }
}
