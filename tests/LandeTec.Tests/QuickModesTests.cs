using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Views with mod="name" take that quick mode's settings, downloaded from the content server.</summary>
    public class QuickModesTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public QuickModesTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ViewsTakeTheirQuickModes_AndAnUnknownModeLeavesTheViewAsWritten()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                Assert.Contains("\"idclient\":\"14\"", _server.Received("getQuickModes"));

                // Mods.xml: btnStart mod="bigButton" (text), txtNote mod="noteEntry" (placeholder),
                // lblSecret mod="hidden" (hide), btnPlain mod="noSuchMode" (no such mode on the server).
                string mods = host.Do("tap btnMods", "(Page Mods)");
                Assert.Contains("button btnStart \"Start now\"", mods);
                Assert.Contains("entry txtNote \"\" placeholder \"Write your note here\"", mods);
                Assert.DoesNotContain("lblSecret", mods);
                Assert.Contains("button btnPlain \"Plain\"", mods);
            }
        }
    }
}
