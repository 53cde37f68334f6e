using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace LandeTec.Tests
{
    /// <summary>The calls the stand-in data server received (its /admin/received?name=soap record).</summary>
    public static class SoapCalls
    {
        /// <summary>The parameters of each call of that method, oldest first.</summary>
        public static List<Dictionary<string, string>> Of(ServerFixture server, string method)
        {
            using (var doc = JsonDocument.Parse(server.Received("soap")))
            {
                return doc.RootElement.EnumerateArray()
                    .Where(c => c.GetProperty("method").GetString() == method)
                    .Select(c => c.GetProperty("params").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()))
                    .ToList();
            }
        }

        /// <summary>Waits until the data server has received count calls of that method that the test
        /// accepts; the parameters of the last.</summary>
        public static Dictionary<string, string> WaitFor(ServerFixture server, string method, Func<Dictionary<string, string>, bool> accept = null, int count = 1)
        {
            var deadline = DateTime.UtcNow + HostSession.DefaultTimeout;
            while (true)
            {
                var calls = Of(server, method).Where(p => accept == null || accept(p)).ToList();
                if (calls.Count >= count)
                    return calls[calls.Count - 1];
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"the data server received no {method} call the test accepts; received: {server.Received("soap")}");
                Thread.Sleep(100);
            }
        }
    }
}
