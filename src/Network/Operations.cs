/*
 * Runs the client-side calls to the content server. Each operation builds an HttpRequestMessage
 * and wraps it in a VCareRequest whose callbacks complete a TaskCompletionSource. It queues that
 * request with Datatank.Instance, and the caller then awaits or blocks on the promise's task. Text
 * responses are deserialized from JSON with Newtonsoft. Failed text requests fault the promise
 * with a ContentServerOfflineException after raising the offline event on a 503, or with a
 * WebException holding the response body otherwise. PostRequest(url, parameters),
 * GetConfigurations and GetClientUrls block the calling thread until a callback fires.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using LandeTec.nodes;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Serilog;
using Plugin.Connectivity;
using LandeTec.Events;
using LandeTec.Exceptions;
using LandeTec.Network.Http;
using LandeTec.Network.Http.Datatank;
using LandeTec.Models.Transfer;
using Xamarin.Forms;

namespace LandeTec.Network
{
    public static class Operations
    {
        /// <summary>
        /// Reports only the device's connectivity through Plugin.Connectivity and does not contact
        /// the server.
        /// </summary>
        public static bool HasNetworkConnection()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// The answer comes back through the promise: true when the heartbeat request succeeds,
        /// false after raising the content-server-offline event when it fails.
        /// </summary>
        public static void ContentServerAvailable(TaskCompletionSource<bool> promise)
        {
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, ContentServerApiUrls.HeartBeatUrl);
            VCareRequest request = new VCareRequest
            {
                RequestMessage = message,
                RetryMessage = false,
                OnSuccessCallback = (HttpResponseMessage response) =>
                {
                    promise.SetResult(true);
                },
                OnFailureCallback = (HttpResponseMessage response) =>
                {
                    Events.Events.ContentServerOffline();
                    promise.SetResult(false);
                }
            };
            Datatank.Instance.AddRequest(request);
        }

        /// <summary>
        /// Uses TrySetException, so a promise that is already completed stays unchanged. A 503
        /// raises the offline event and faults with an empty-message ContentServerOfflineException,
        /// and any other status faults with the server's response body as the WebException message.
        /// </summary>
        static void ContentRequestFailed(HttpResponseMessage response, TaskCompletionSource<String> promise)
        {
            if ((int) response.StatusCode == 503)
            {
                Events.Events.ContentServerOffline();
                promise.TrySetException(new ContentServerOfflineException(""));
            }
            else
            {
                // Blocks on reading the body before faulting the promise.
                var responseString = response?.Content.ReadAsStringAsync().Result;
                // An error has occured on the server.
                promise.TrySetException(new WebException(responseString));
            }
        }

        /// <summary>
        /// Both callbacks complete the promise with the raw response, so this method never faults
        /// the promise and the caller must check the status code itself.
        /// </summary>
        internal static void PostXmlRequest(string url, XmlDocument xml,
            TaskCompletionSource<HttpResponseMessage> promise)
        {
            var requestContent = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(xml.InnerXml, Encoding.UTF8, "application/xml")
            };

            var request = new VCareRequest()
            {
                RequestMessage = requestContent,
                OnSuccessCallback = response => { promise.TrySetResult(response); },
                OnFailureCallback = response => { promise.TrySetResult(response); }
            };
            Datatank.Instance.AddRequest(request);
        }

        /// <summary>
        /// If the request fails, Task.Result throws an AggregateException that wraps the exception
        /// set by ContentRequestFailed.
        /// </summary>
        public static String PostRequest(String url, Dictionary<String, String> parameters)
        {
            var promise = new TaskCompletionSource<String>();
            PostRequest(url, parameters, promise);
            return promise.Task.Result;
        }

        /// <summary>
        /// Sends the parameters as a form-url-encoded body, and on success reads the whole body as
        /// a string synchronously inside the callback.
        /// </summary>
        static void PostRequest(string url, Dictionary<string, string> parameters, TaskCompletionSource<String> promise)
        {
            var requestContent = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(parameters)
            };

            var request = new VCareRequest()
            {
                RequestMessage = requestContent,
                OnSuccessCallback = response =>
                {
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    promise.TrySetResult(responseString);
                },
                OnFailureCallback = response => { ContentRequestFailed(response, promise); }
            };
            Datatank.Instance.AddRequest(request);
        }
        
        /// <summary>
        /// On failure the promise gets a WebException with no message, so the status code and body
        /// are not passed on.
        /// </summary>
        static void GetBinaryRequest(string url, TaskCompletionSource<byte[]> promise)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, url);

            var request = new VCareRequest()
            {
                RequestMessage = requestMessage,
                OnSuccessCallback = response =>
                {
                    var responseBytes = response.Content.ReadAsByteArrayAsync().Result;
                    promise.TrySetResult(responseBytes);
                },
                OnFailureCallback = response => { promise.TrySetException(new WebException()); }
            };
            Datatank.Instance.AddRequest(request);
        }

        /// <summary>
        /// Posts the access code as the "code" form field and blocks for the reply. If the body is
        /// the JSON literal null, the result is null rather than an empty list.
        /// </summary>
        public static List<ClientConfiguration> GetConfigurations(string accessCode)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("code", accessCode);

            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.ApiVersionCheckUrl, parameters, promise);
            return JsonConvert.DeserializeObject<List<ClientConfiguration>>(promise.Task.Result);
        }

        /// <summary>
        /// Works like GetConfigurations but posts to the client endpoints URL and yields ClientUrl
        /// entries.
        /// </summary>
        public static List<ClientUrl> GetClientUrls(string accessCode)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("code", accessCode);

            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.ClientEndpointsUrl, parameters, promise);
            return JsonConvert.DeserializeObject<List<ClientUrl>>(promise.Task.Result);
        }

        /// <summary>
        /// Builds the form fields shared by the application content requests; the version goes into
        /// the URL instead.
        /// </summary>
        static Dictionary<string, string> GetApplicationParameters(string applicationId, string timestamp)
        {
            // Any idiom other than Phone, including desktop or TV, is reported as TABLET.
            var systemType = Device.Idiom == TargetIdiom.Phone ? Settings.PHONE : Settings.TABLET;

            var parameters = new Dictionary<string, string>();
            parameters.Add("appId", applicationId);
            parameters.Add("idclient", Settings.ClientID.ToString());
            parameters.Add("system", systemType.ToString());
            parameters.Add("timestamp", timestamp);
            return parameters;
        }

        /// <summary>
        /// Awaits the promise instead of blocking, so a failed request surfaces as the exception
        /// from ContentRequestFailed itself.
        /// </summary>
        public static async Task<List<ImageNode>> GetApplicationImages(string applicationId, string version, string timestamp)
        {
            var parameters = GetApplicationParameters(applicationId, timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.FileListUrl(version), parameters, promise);
            return JsonConvert.DeserializeObject<List<ImageNode>>(await promise.Task);
        }

        public static async Task<List<InstallAppNode>> GetApplicationPages(string applicationId, string version, string timestamp)
        {
            var parameters = GetApplicationParameters(applicationId, timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.CodeUrl(version), parameters, promise);
            var pagesString = await promise.Task;
            // Logs the whole raw response at Information level before it is parsed.
            Serilog.Log.Information(pagesString);
            return JsonConvert.DeserializeObject<List<InstallAppNode>>(pagesString);
        }

        public static async Task<List<MetaDataNode>> GetApplicationMetaData(string applicationId, string version,
            string timestamp)
        {
            var parameters = GetApplicationParameters(applicationId, timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.MetaDataUrl(version), parameters, promise);
            return JsonConvert.DeserializeObject<List<MetaDataNode>>(await promise.Task);
        }

        public static async Task<List<FromTemplateNode>> GetApplicationFormTemplates(string applicationId, string version, string timestamp)
        {
            var parameters = GetApplicationParameters(applicationId, timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.FormTemplatesUrl(version), parameters, promise);
            return JsonConvert.DeserializeObject<List<FromTemplateNode>>(await promise.Task);
        }

        public static async Task<List<FromTemplateMetaDataNode>> GetApplicationFormTemplateMetaData(string applicationId,
            string version, string timestamp)
        {
            var parameters = GetApplicationParameters(applicationId, timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.FormMetaDataUrl(version), parameters, promise);
            return JsonConvert.DeserializeObject<List<FromTemplateMetaDataNode>>(await promise.Task);
        }

        public static async Task<List<htmlNode>> GetHtmlContent(string timestamp)
        {
            // Passes an empty application id, so "appId" is sent as an empty field.
            var parameters = GetApplicationParameters("", timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.WebDataUrl, parameters, promise);
            return JsonConvert.DeserializeObject<List<htmlNode>>(await promise.Task);
        }

        internal static async Task<List<QuickMode>> GetQuickModes(string timestamp)
        {
            // Like GetHtmlContent, this sends an empty application id and targets an endpoint that
            // has no version parameter.
            var parameters = GetApplicationParameters("", timestamp);
            var promise = new TaskCompletionSource<string>();
            PostRequest(ContentServerApiUrls.QuickModesUrl, parameters, promise);
            return JsonConvert.DeserializeObject<List<QuickMode>>(await promise.Task);
        }

        /// <summary>
        /// The url is used as given and is not built through ContentServerApiUrls.
        /// </summary>
        public static async Task<byte[]> GetImage(string url)
        {
            var promise = new TaskCompletionSource<byte[]>();
            GetBinaryRequest(url, promise);
            return await promise.Task;
        }
    }
}
