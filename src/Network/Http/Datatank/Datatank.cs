/*
 * A process-wide, lazily created singleton that queues HTTP requests and runs each one on its own
 * background thread. Requests enter through AddRequest, and both AddRequest and a 10 ms timer call
 * ProcessQueue to drain the queue. ExecuteRequest picks the success or failure callback from the
 * status code. On 502 or 503 it puts a copy of the request back on the queue until the retry limit
 * is reached.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;

namespace LandeTec.Network.Http.Datatank
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public class Datatank
    {
        static Datatank _instance;
        static readonly object CreationLock = new object();

        readonly ConcurrentQueue<VCareRequest> _currentRequests = new ConcurrentQueue<VCareRequest>();

        /// <summary>
        /// Makes ProcessQueue return at once if another call is already dispatching.
        /// </summary>
        bool _processingQueue = false;
        /// <summary>
        /// Count of started request threads. Each thread decrements it when it finishes, whatever
        /// the outcome.
        /// </summary>
        int _workers = 0;

        Timer _queueProcessor;

        int _requestLimit = 10;
        int _maxRetryLimit = 4;

        Datatank()
        {
            Serilog.Log.Information("Initializing the VCare Datatank.");
            // Fires after 10 ms and then every 10 ms, so retries and requests held back by the
            // worker limit are picked up without a new AddRequest call.
            _queueProcessor = new Timer((state) =>
            {
                ProcessQueue();
            }, null, 10, 10);
        }

        public static Datatank Instance
        {
            get
            {
                lock (CreationLock)
                {
                    // The lock ensures only one instance is created even when the first accesses
                    // race.
                    return _instance ?? (_instance = new Datatank());
                }
            }
        }

        public void AddRequest(VCareRequest request)
        {
            _currentRequests.Enqueue(request);
            ProcessQueue();
        }

        void ProcessQueue()
        {
            if (_processingQueue)
            {
                return;
            }

            _processingQueue = true;

            // Dispatch goes on while the count is at most 10, so a new thread can still start when
            // 10 are already running.
            while (!_currentRequests.IsEmpty && _workers <= _requestLimit)
            {
                if (_currentRequests.TryDequeue(out VCareRequest request))
                {
                    Serilog.Log.Debug("Processing Queue Item");
                    var thread = new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        ExecuteRequest(request);
                    });
                    thread.Start();
                    Interlocked.Increment(ref _workers);
                }
            }

            _processingQueue = false;
        }
        
        void ExecuteRequest(VCareRequest request)
        {
            try
            {
                // Blocks this worker thread until the response arrives.
                var response = request.ExecuteRequest().Result;

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                    case HttpStatusCode.Accepted:
                        request.OnSuccessCallback?.Invoke(response);
                        break;
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                        request.FailureCount++;
                        // With retries enabled, failures 1 to 3 re-enqueue the request and the 4th
                        // invokes the failure callback. With RetryMessage false, the first failure
                        // goes straight to the failure callback.
                        if (request.FailureCount == _maxRetryLimit || !request.RetryMessage)
                        {
                            request.OnFailureCallback?.Invoke(response);
                        }
                        else
                        {
                            // A sent message can't be sent again, so the retry sends a copy.
                            request.RequestMessage = new System.Net.Http.HttpRequestMessage(request.RequestMessage.Method, request.RequestMessage.RequestUri) { Content = request.RequestMessage.Content };
                            _currentRequests.Enqueue(request);
                        }

                        break;
                    default:
                        request.OnFailureCallback?.Invoke(response);
                        break;
                }
            }
            catch (Exception e)
            {
                // A thrown exception is not retried. The caller gets a synthesized 503 response
                // instead.
                Utilities.Log("Exception processing HTTP request: " + e.ToString());
                var response = new System.Net.Http.HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.ServiceUnavailable
                };
                request.OnFailureCallback?.Invoke(response);
            }
            finally
            {
                Interlocked.Decrement(ref _workers);
            }
        }
    }
}
