using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The host's start with nothing installed shows the access-code page.</summary>
    public class StartTests
    {
        [Fact]
        public void NothingInstalled_ShowsTheAccessCodePage()
        {
            using (var host = HostSession.Start())
            {
                string screen = host.WaitFor("(ClientKeyPage)");
                Assert.Contains("entry keyEntry \"\" placeholder \"Enter Client Key\"", screen);
                Assert.Contains("button loadButton \"Load\"", screen);

                // Typed commands reach its views.
                host.Do("type keyEntry DEMO1", "entry keyEntry \"DEMO1\"");
            }
        }
    }
}
