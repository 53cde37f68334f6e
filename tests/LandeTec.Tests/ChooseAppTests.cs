using Xunit;

namespace LandeTec.Tests
{
    /// <summary>With several apps installed, the home app lists them; a tile opens its app's login page.</summary>
    public class ChooseAppTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ChooseAppTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void HomeListsEachApp_AndATileOpensThatAppsLogin()
        {
            using (var host = CareApp.Start(_server))
            {
                // Home's page runs onLoad~method:getapplist: one tile per app but Home itself,
                // its name (config applicationname), icon and description.
                string apps = host.WaitFor("\"Daily tasks\"");
                Assert.Contains("label VC_Label \"Care home\"", apps);
                Assert.Contains("image Care (stream)", apps);
                Assert.Contains("label VC_Label \"Residents and alerts\"", apps);
                Assert.Contains("label VC_Label \"Task list\"", apps);
                Assert.DoesNotContain("\"All apps\"", apps);
                // Tasks has no stored Icon image: its tile goes without one.
                Assert.Contains("image Tasks (none)", apps);

                host.Do("tap Tasks#2", "=== page \"Tasks login\" (Page Login) ===");
            }
        }
    }
}
