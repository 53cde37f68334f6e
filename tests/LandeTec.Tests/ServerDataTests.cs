/*
 * Starts the program with the DEMO1 activation code against this class's stub server, signs in,
 * opens Notes and checks that the getNotes reply fills both the list rows and the label, and that
 * the server recorded a getNotes SOAP call.
 */
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>A data server's reply fills a list and a label.</summary>
    public class ServerDataTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ServerDataTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void GetNotesReply_FillsTheListAndTheLabel()
        {
            using (var host = _server.StartHost("activation_code=DEMO1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser demo");
                host.Send("type txtPass demo1");
                host.Do("tap Login", "(Page Main)");

                // Notes' lstNotes: update~load:method,getNotes, onUpdate LoadResponse and passTo lblNotes.
                string notes = host.Do("tap btnNotes", "  row 1: \"Second note \" | \"admin \"");
                // Do has already waited for row 1, so row 0 and the label are checked on that same
                // screen text.
                Assert.Contains("  row 0: \"Welcome to the demo \" | \"admin \"", notes);
                Assert.Contains("label lblNotes \"Welcome to the demo\"", notes);
                Assert.Contains("getNotes", _server.Received("soap"));
            }
        }
    }
}
