/*
 * Checks two content-download rules without starting the program. The theory changes one field of
 * a page row and checks InstallAppNode.isValid. The async test runs a local HttpListener that
 * answers 503 once and then echoes the posted form, so Operations.PostRequest must send the same
 * form again to get its reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LandeTec.Network;
using LandeTec.nodes;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The page rows behind the content download: sendCode's rows are stored only when every required field has text (InstallAppNode.isValid);
    /// a content request the server answers 503 is sent again.</summary>
    public class ContentDownloadRules
    {
        /// <summary>
        /// The row starts valid: every field has text except config and pages_lastUpdate, which are
        /// empty, as the null-field case shows.
        /// </summary>
        private static InstallAppNode Page() => new InstallAppNode
        {
            appList_id = "101", appList_name = "Ops", appList_description = "Operations", page_id = "10101",
            page_server = "1", page_version = "1", page_idclient = "11", page_name = "Login",
            page_page = "<Page Title=\"Login\" />", appList_appList_id = "101", config = "", pages_lastUpdate = "",
        };

        [Theory]
        [InlineData(null, "", true)]                 // config and pages_lastUpdate are not required
        [InlineData("page_name", "", false)]
        [InlineData("page_page", "   ", false)]
        [InlineData("appList_appList_id", "", false)]
        public void APageRow_IsStoredOnlyWhenEveryRequiredFieldHasText(string field, string value, bool valid)
        {
            var node = Page();
            // field must name a public field of InstallAppNode; blank text ("" or spaces) is what
            // the invalid cases try.
            if (field != null)
                typeof(InstallAppNode).GetField(field).SetValue(node, value);

            Assert.Equal(valid, node.isValid());
        }

        [Fact]
        public void AMissingRequiredField_Throws_SoTheStepFails()
        {
            var node = Page();
            // null rather than empty: isValid throws instead of returning false.
            node.page_version = null;

            Assert.Throws<NullReferenceException>(() => node.isValid());
        }

        [Fact]
        public async Task ARequestAnswered503_IsSentAgain_WithItsForm()
        {
            string url = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                // The server is busy once (503), then answers with the form it received.
                _ = Task.Run(() =>
                {
                    // The first request gets 503 and every later one 200. The loop ends only when
                    // listener.Close makes GetContext throw, ending this background task.
                    for (int status = 503; ; status = 200)
                    {
                        var context = listener.GetContext();
                        // Echoing the body lets the test check that the resent request still
                        // carries "code=DEMO1".
                        string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                        context.Response.StatusCode = status;
                        using (var writer = new StreamWriter(context.Response.OutputStream))
                            writer.Write(form);
                    }
                });

                var reply = Task.Run(() => Operations.PostRequest(url + "getURL.php", new Dictionary<string, string> { { "code", "DEMO1" } }));

                // The 30-second delay bounds the wait: if PostRequest hangs or keeps retrying, the
                // delay wins and the test fails instead of blocking.
                Assert.Same(reply, await Task.WhenAny(reply, Task.Delay(TimeSpan.FromSeconds(30))));
                Assert.Equal("code=DEMO1", await reply);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
