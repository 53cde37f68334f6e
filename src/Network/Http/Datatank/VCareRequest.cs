/*
 * Wraps one HTTP request with its success and failure callbacks and retry settings. ExecuteRequest
 * sends it through a fresh HttpClient whose timeout is TimeToLive seconds and disposes that client
 * when the response arrives. This class itself never reads the callbacks or the counters.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LandeTec.Network.Http.Datatank
{
    public class VCareRequest
    {
        /// <summary>
        /// Seconds; the default of 20 becomes a TimeSpan of 0 h 0 min 20 s.
        /// </summary>
        public int TimeToLive = 20;
        public int FailureCount = 0;
        public bool RetryMessage = true;

        public HttpRequestMessage RequestMessage;
        public Action<HttpResponseMessage> OnSuccessCallback;
        public Action<HttpResponseMessage> OnFailureCallback;

        HttpClient CreateHttpClient()
        {
            return new HttpClient()
            {
                Timeout = new TimeSpan(0, 0, TimeToLive)
            };
        }

        public async Task<HttpResponseMessage> ExecuteRequest()
        {
            using (HttpClient client = CreateHttpClient())
            {
                return await client.SendAsync(RequestMessage).ConfigureAwait(false);
            }
        }
    }
}
