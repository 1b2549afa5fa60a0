// Stands in for DeviceApi of the generated client of the cloud API (IO.Swagger.Api):
// device keys, heartbeats, updates and events, over HTTP.
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /devices and /authenticate/device.
    /// </summary>
    public class DeviceApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public DeviceApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// POST /authenticate/device: gets the key of the device with the given MAC addresses.
        /// </summary>
        public async Task<DeviceAuthenticateResponse> AuthenticateDevicePostAsync(DeviceAuthenticateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/authenticate/device", null, body);
            return (await _apiClient.SendAsync<DeviceAuthenticateResponse>("AuthenticateDevicePost", request)).Data;
        }

        /// <summary>
        /// POST /devices/heartbeat
        /// </summary>
        public async Task DevicesHeartbeatPostAsync(DeviceHeartbeatRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/devices/heartbeat", null, body);
            await _apiClient.SendAsync<object>("DevicesHeartbeatPost", request);
        }

        /// <summary>
        /// POST /devices/{id}: updates the device. Null members are left out of the body.
        /// </summary>
        public Task<ApiResponse<object>> DevicesIdPostAsyncWithHttpInfo(string id, DeviceUpdateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/devices/" + ApiClient.PathParameter(id), null, body);
            return _apiClient.SendAsync<object>("DevicesIdPost", request);
        }

        /// <summary>
        /// POST /devices/event, synchronously.
        /// </summary>
        public void DevicesEventPost(DevicesEventRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/devices/event", null, body);
            _apiClient.Send<object>("DevicesEventPost", request);
        }
    }
}
