// Stands in for the request plumbing of the generated client of the cloud API (IO.Swagger.Client):
// builds the HTTP request from a Configuration, sends it with HttpClient and decodes the JSON answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Sends the requests of the Api classes. Internal: the app never names it.
    /// </summary>
    internal class ApiClient
    {
        /// <summary>
        /// Header name of the API key, also its key in Configuration.ApiKey.
        /// </summary>
        internal const string ApiKeyHeader = "X-API-KEY";

        private static readonly HttpClient _httpClient = new HttpClient();

        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };

        private readonly Configuration _configuration;

        internal ApiClient(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Escapes a path parameter.
        /// </summary>
        internal static string PathParameter(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Builds a request to BasePath + path. Query parameters whose value is null are left out.
        /// A body object is sent as JSON; content, when given, is sent as it is.
        /// </summary>
        internal HttpRequestMessage CreateRequest(HttpMethod method, string path,
            IEnumerable<KeyValuePair<string, object>> queryParameters, object body, HttpContent content = null)
        {
            var url = new StringBuilder((_configuration.BasePath ?? "").TrimEnd('/'));
            url.Append(path);
            if (queryParameters != null)
            {
                char separator = '?';
                foreach (var parameter in queryParameters)
                {
                    if (parameter.Value == null)
                        continue;
                    url.Append(separator).Append(Uri.EscapeDataString(parameter.Key)).Append('=')
                        .Append(Uri.EscapeDataString(ParameterToString(parameter.Value)));
                    separator = '&';
                }
            }

            var request = new HttpRequestMessage(method, url.ToString());
            request.Headers.TryAddWithoutValidation("Accept", "application/json");
            foreach (var header in _configuration.GetDefaultHeaders())
            {
                request.Headers.Remove(header.Key);
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            string apiKey;
            if (_configuration.ApiKey != null && _configuration.ApiKey.TryGetValue(ApiKeyHeader, out apiKey) && !string.IsNullOrEmpty(apiKey))
            {
                request.Headers.TryAddWithoutValidation(ApiKeyHeader, apiKey);
            }

            if (content != null)
            {
                request.Content = content;
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, _serializerSettings), Encoding.UTF8, "application/json");
            }
            return request;
        }

        /// <summary>
        /// Sends the request and decodes the answer as T.
        /// </summary>
        internal async Task<ApiResponse<T>> SendAsync<T>(string operation, HttpRequestMessage request)
        {
            HttpResponseMessage response;
            string text;
            try
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new ApiException(0, "Error calling " + operation + ": " + e.Message, e);
            }
            catch (TaskCanceledException e)
            {
                throw new ApiException(0, "Error calling " + operation + ": " + e.Message, e);
            }
            using (response)
            {
                return ReadResponse<T>(operation, response, text);
            }
        }

        /// <summary>
        /// Sends the request synchronously and decodes the answer as T.
        /// </summary>
        internal ApiResponse<T> Send<T>(string operation, HttpRequestMessage request)
        {
            HttpResponseMessage response;
            string text;
            try
            {
                response = _httpClient.Send(request);
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (HttpRequestException e)
            {
                throw new ApiException(0, "Error calling " + operation + ": " + e.Message, e);
            }
            catch (TaskCanceledException e)
            {
                throw new ApiException(0, "Error calling " + operation + ": " + e.Message, e);
            }
            using (response)
            {
                return ReadResponse<T>(operation, response, text);
            }
        }

        /// <summary>
        /// A status outside 2xx throws ApiException with that status and the body of the answer.
        /// </summary>
        private static ApiResponse<T> ReadResponse<T>(string operation, HttpResponseMessage response, string text)
        {
            int status = (int)response.StatusCode;
            if (status < 200 || status > 299)
            {
                throw new ApiException(status, "Error calling " + operation + ": " + text);
            }
            T data = default(T);
            if (!string.IsNullOrWhiteSpace(text))
            {
                data = JsonConvert.DeserializeObject<T>(text, _serializerSettings);
            }
            return new ApiResponse<T>(status, data);
        }

        private static string ParameterToString(object value)
        {
            if (value is bool)
                return (bool)value ? "true" : "false";
            var formattable = value as IFormattable;
            if (formattable != null)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }
    }
}
