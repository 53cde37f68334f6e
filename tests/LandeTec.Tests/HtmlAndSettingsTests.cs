/*
 * Checks two pages of the Extras app: the help page's web views and the settings page's details.
 * Both are read through Screens.Lines, which keeps only the lines starting with "web ".
 */
using System.Linq;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>OnLoad~getHTML shows the stored HTML; update~action:displaysettings and method:getsettingshtml show the settings page.</summary>
    public class HtmlAndSettingsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public HtmlAndSettingsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StoredHtmlShows_AndTheSettingsPageShowsDeviceKeyServerAndVersion()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                // webHelp: getHTML:welcome (client.json html); webMissing names HTML the server never sent: it stays empty.
                var help = Screens.Lines(host.Do("tap btnHelp", "(Page Help)"), "web ").ToList();
                // The indexes follow the order in which the screen lists the page's web views.
                Assert.Equal("web VC_WebView \"Welcome to Extras Stored help text for the residents.\"", help[0]);
                Assert.Equal("web VC_WebView \"\"", help[1]);

                host.Do("tap btnBack", "(Page Main)");
                var settings = Screens.Lines(host.Do("tap btnSettings", "(Page Settings)"), "web ").ToList();
                // Exactly two web views are expected, and the loop requires each of them to carry
                // all four details below.
                Assert.Equal(2, settings.Count);
                foreach (string web in settings)
                {
                    Assert.Contains("Loaded Code " + ExtrasSession.Code, web);
                    // The expected version is read from the framework assembly at run time, so the
                    // test follows its version number without edits.
                    Assert.Contains("Framework version " + typeof(GarnelorXamarinApplication).Assembly.GetName().Version, web);
                    // The web service shown is the fixture's base URL plus /soap.
                    Assert.Contains("Web Service:Local " + _server.BaseUrl + "/soap", web);
                    // The model is this machine's name, and the platform is reported as Android.
                    Assert.Contains("Model " + System.Environment.MachineName + " Platform Android", web);
                }
            }
        }
    }
}
