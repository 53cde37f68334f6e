using Xunit;

namespace LandeTec.Tests
{
    /// <summary>J9: a filled-in form reaches the data server (send, sendex with xmlBuilder); the reply picks the next page.</summary>
    public class J09_SendForm : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public J09_SendForm(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void EnteredValuesAreSent_AndAMissingNameIsReported()
        {
            using (var host = _server.StartHost("activation_code=JOBC1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser clerk");
                host.Send("type txtPass clerk1");
                host.Do("tap Login", "(Page Main)");
                host.Do("tap btnVisit", "[Happy | Calm | Upset]");

                // Nothing entered: the server's message, and send's failValidation page.
                string fail = host.Do("tap btnSend", "alert \"Error:\" \"Message:\\nMissing psName\\n\"");
                Assert.Contains("(Page VisitFail)", fail);
                host.Do("answer OK", "(Page VisitFail)");
                host.Do("tap btnBack", "(Page Visit)");

                host.Send("type txtName Mrs Smith");
                host.Send("type txtRoom 12");
                host.Send("pick pkMood 1");
                host.Do("tap btnSend", "(Page VisitDone)");
                var visit = SoapCalls.WaitFor(_server, "saveVisit", p => p["psName"] == "Mrs Smith");
                Assert.Equal("12", visit["psRoom"]);
                Assert.Equal("C", visit["psMood"]);
                Assert.Equal("visit", visit["psKind"]);   // sendconfig~sendValue: the literal

                // sendex with xmlBuilder: the values go as one XML parameter.
                host.Do("tap btnBack", "(Page Visit)");
                host.Do("tap btnSendXml", "(Page VisitDone)");
                var xml = SoapCalls.WaitFor(_server, "saveVisitXml");
                Assert.Equal("<visit><psName>Mrs Smith</psName><psRoom>12</psRoom><psMood>C</psMood></visit>", xml["psVisitXML"]);
                Assert.False(xml.ContainsKey("psName"));
            }
        }
    }
}
