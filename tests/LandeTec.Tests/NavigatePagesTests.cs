using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Pages are built from their XML with their metadata; setPage and setPage:lastPage move between them, as do the back key and swipes.</summary>
    public class NavigatePagesTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public NavigatePagesTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SetPageShowsTheNamedPage_AndLastPageGoesBack()
        {
            using (var host = _server.StartHost("activation_code=DEMO1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser demo");
                host.Send("type txtPass demo1");
                string main = host.Do("tap Login", "(Page Main)");
                Assert.Contains("button btnNext \"Next page\"", main);

                // Main's lblHello: onClick~method:x. The page's loading overlay (a spinner on a
                // dimmed background) shown for the action is hidden again when it ends.
                string after = host.Do("tap lblHello", "(Page Main)");
                Assert.DoesNotContain("busy", after);

                // Main's btnNext: onClick~setPage:Done; Done's btnBack: onClick~setPage:lastPage.
                string done = host.Do("tap btnNext", "(Page Done)");
                Assert.Contains("label lblDone \"Done\"", done);
                host.Do("tap btnBack", "(Page Main)");

                // The back key goes to Done's btn_back target (onClick~setPage:Notes), not the last page.
                host.Do("tap btnNext", "(Page Done)");
                host.Do("back", "(Page Notes)");
                host.Do("tap btnBack", "(Page Done)");
                // Swiping Done right clicks btnBack (swipRight~meta:onclick): the last page, Main.
                host.Do("swipe lblDone right", "(Page Main)");
            }
        }
    }
}
