/*
 * Signs in to Extras and taps the Links page's buttons, checking the uri line each one prints,
 * then checks the alerts for a bad link and for no network.
 */
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Openuri and openBrowser~fixedURL hand the link to the device's browser.</summary>
    public class OpenLinksTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public OpenLinksTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void LinksOpenInTheBrowser_ABrokenOneOrNoNetworkShowsAnAlert()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                host.Do("tap btnLinks", "(Page Links)");
                // The metadata writes the links' colons as &colon.
                host.Do("tap btnOpenHelp", "uri https://help.example.org/extras");
                host.Do("tap btnBrowser", "uri https://www.example.org/");

                host.Do("tap btnBadLink", "alert \"Error\" \"Failed to open Url:no link here\"");
                // The error alert is answered so the later taps reach the page.
                host.Send("answer Ok");

                host.Send("offline");
                string offline = host.Do("tap btnOpenHelp", "alert \"No Internet\"");
                // No uri line: off line, the link is not handed to the browser.
                Assert.DoesNotContain("uri ", offline);
            }
        }
    }
}
