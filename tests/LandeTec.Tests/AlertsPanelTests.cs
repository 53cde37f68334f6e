using Xunit;

namespace LandeTec.Tests
{
    /// <summary>AlertPanel~make lays the server's alert rows out as a grid with a More button; loadalertslist lists them all.</summary>
    public class AlertsPanelTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public AlertsPanelTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void PanelShowsTheFirstAlerts_AndMoreListsAll()
        {
            using (var host = CareApp.Start(_server))
            {
                CareApp.SignIn(host);

                // Upright: 4 columns for 5 alerts, so 3 tiles and the More button; long texts are cut.
                string panel = host.Do("tap btnAlerts", "\"Allergi...\"");
                Assert.Contains("image VC_Image (stream) (tap)\nlabel VC_Label \"Falls\" (tap)", panel.Replace("\r", ""));
                // The second alert's photo is not a picture: its tile goes without one.
                Assert.Contains("image VC_Image (none) (tap)\nlabel VC_Label \"Diabetic\" (tap)", panel.Replace("\r", ""));
                Assert.DoesNotContain("\"DNR\"", panel);
                Assert.Contains("button btnMore \"More\"", panel);

                // informationMessage: a tap shows the alert's title and description.
                host.Do("tap VC_Label", "alert \"Falls risk\" \"Falls\" [OK]");
                host.Do("answer OK", "(Page Alerts)");

                string all = host.Do("tap btnMore", "(5 rows)");
                Assert.Contains("  row 2: \"Allergic to penicillin \"", all);
                Assert.Contains("  row 4: \"Hearing aid \"", all);
            }
        }
    }
}
