/*
 * Runs the Extras app on line once so its replies are stored, quits it, then starts it again in
 * the same HOME with the network off. The second run checks that stored replies fill the clients
 * list, that offline metadata hides the upload button and refuses a visit, and that no saveVisit
 * reaches the server.
 */
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>With the device off line, offline~ metadata runs (messages, hidden views) and the
    /// stored methods (signIn, getClientExtended) are answered by their last good replies.</summary>
    public class OfflineTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public OfflineTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void OffLine_StoredRepliesAnswer_AndOfflineMetadataRuns()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                string online = host.Do("tap btnClients", "  row 1: \"Bob Jones \" | \"14 \"");
                Assert.Contains("button btnUpload \"Upload photos\"", online);
                // A clean exit before restarting: the second session reuses this HOME and its
                // database.
                Assert.Equal(0, host.Quit());

                // Started again in the same HOME with the network off.
                using (var again = HostSession.Start(host.Home, _server.ContentServerUrl))
                {
                    again.WaitFor("(Page Login)");
                    // Off line is set before signing in, so the sign-in itself is answered from
                    // the stored reply.
                    again.Send("offline");
                    ExtrasSession.SignIn(again);
                    // A call that fails off line raises this alert, which is answered before the
                    // next tap.
                    again.WaitFor("alert \"Exception executing SOAP request\"");
                    again.Send("answer OK");

                    string clients = again.Do("tap btnClients", "  row 1: \"Bob Jones \" | \"14 \"");
                    Assert.Contains("  row 0: \"Alice Smith \" | \"12 \"", clients);
                    // The upload button seen on line is gone here.
                    Assert.DoesNotContain("btnUpload", clients);
                    again.WaitFor("alert \"Exception executing SOAP request\"");
                    again.Send("answer OK");

                    again.Send("type txtVisit Checked in");
                    again.Do("tap btnVisit", "alert \"Off-Line:\" \"No network, the visit can't be recorded now\"");
                    // The visit was refused on the device, so the server's SOAP log holds no
                    // saveVisit.
                    Assert.DoesNotContain("saveVisit", _server.Received("soap"));
                }
            }
        }
    }
}
