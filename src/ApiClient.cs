using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace GenDocCLI
{
    /// <summary>
    /// Sends one JSON document to the document-generator API named in the settings.
    /// </summary>
    public class ApiClient
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// True on a success status, false on any other; a failed connection throws to the caller.
        /// </summary>
        public async Task<bool> CallGenDoc(string json)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Properties.Settings.Default.API)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Properties.Settings.Default.Token);
            using (var response = await Client.SendAsync(request))
            {
                return response.IsSuccessStatusCode;
            }
        }
    }
}
