using Xunit;

namespace LandeTec.Tests
{
    /// <summary>An icon panel built from the server's rows; an icon opens its page or runs a tag's action.</summary>
    public class IconPanelTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public IconPanelTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void IconsOpenTheirPageOrRunTheirAction()
        {
            using (var host = CareApp.Start(_server))
            {
                CareApp.SignIn(host);
                string menu = host.Do("tap btnMenu", "label VC_Label \"Alerts\"");
                foreach (string caption in new[] { "Residents", "Visits", "Help", "Sign out" })
                    Assert.Contains("image VC_Image (stream) (tap)\nlabel VC_Label \"" + caption + "\"", menu.Replace("\r", ""));

                // setPage: the page opens; back returns to the menu.
                host.Do("tap " + CareApp.TapTargetAfter(menu, "Residents"), "(Page Residents)");
                host.Do("tap btnBack", "(Page Menu)");

                // Help names a tag the page has not got: the tap does nothing.
                host.Do("tap " + CareApp.TapTargetAfter(menu, "Help"), "(Page Menu)");

                // setPageMeta runs that tag's action: actSignOff signs off.
                host.Do("tap " + CareApp.TapTargetAfter(menu, "Sign out"), "(Page Login)");
                Assert.Contains("\"signOff\"", _server.Received("soap"));
            }
        }
    }
}
