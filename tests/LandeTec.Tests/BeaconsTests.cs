using Xunit;

namespace LandeTec.Tests
{
    /// <summary>With client_estimote on, the device scans; beacons it reports are looked up (updateCache,
    /// beaconsConfig) and the beacon view shows the residents near them.</summary>
    public class BeaconsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public BeaconsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ReportedBeacons_AreLookedUp_AndShowTheirResidents_UntilOutOfRange()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                // isbeacon views show only while beacons are configured.
                host.WaitFor("button btnWatch \"Watch residents nearby\"");
                host.Send("tap btnWatch");

                // Beacon 10/1 is hot spot "101" (Carol White); 99/9 is near no one.
                string screen = host.Do("beacon 10 1 99 9", "label lblName \"Carol White\"");
                Assert.DoesNotContain("not scanning", host.Output);
                Assert.DoesNotContain("Dan Green", screen);

                string soap = _server.Received("soap");
                Assert.Contains("\"psHotSpot\":\"101\"", soap);
                Assert.Contains("\"psHotSpot\":\"999\"", soap);

                // Out of range of all (the page drops reports closer than 15 s apart): no panel stays.
                host.Send("wait 16");
                host.Send("beacon");
                host.WaitFor(s => !s.Contains("lblName"), "no resident panel", System.TimeSpan.FromSeconds(60));
            }
        }
    }
}
