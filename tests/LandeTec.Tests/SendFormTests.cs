using Xunit;

namespace LandeTec.Tests
{
    /// <summary>A filled-in form reaches the data server (send, sendex with xmlBuilder, submiteform); the reply or
    /// setPageForm picks the next page; missing mandatory answers are listed instead.</summary>
    public class SendFormTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SendFormTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void EnteredValuesAreSent_AndMissingOnesAreReported()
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
                var visit = SoapCalls.WaitFor(_server, "recordVisit", p => p["psName"] == "Mrs Smith");
                Assert.Equal("12", visit["psRoom"]);
                Assert.Equal("C", visit["psMood"]);
                Assert.Equal("visit", visit["psKind"]);   // sendconfig~sendValue: the literal

                // sendex with xmlBuilder: the values go as one XML parameter, escaped as XML text.
                host.Do("tap btnBack", "(Page Visit)");
                host.Send("type txtName Smith & Jones");
                host.Do("tap btnSendXml", "(Page VisitDone)");
                var xml = SoapCalls.WaitFor(_server, "recordVisitXml");
                Assert.Equal("<visit><psName>Smith &amp; Jones</psName><psRoom>12</psRoom><psMood>C</psMood></visit>", xml["psVisitXML"]);
                Assert.False(xml.ContainsKey("psName"));

                // The review form: submiteform lists the missing mandatory answers and sends nothing;
                // submiteIncompletform sends what there is; a complete form is sent and setPageForm follows.
                host.Do("tap btnBack", "(Page Visit)");
                host.Do("tap btnBack", "(Page Main)");
                host.Do("tap btnReview", "picker RATING \"How was the visit?\" [  | Good | Poor] = none");
                host.Do("tap btnSubmit", "alert \"The following mandatory fields need to be completed\" \"* How was the visit?\\n\\n* Notes\\n\\n\"");
                host.Do("answer OK", "(Page Review)");
                Assert.Empty(SoapCalls.Of(_server, "saveReview"));
                host.Send("tap btnDraft");
                Assert.Equal("<answers></answers>", SoapCalls.WaitFor(_server, "saveReview", p => p["psDate"] == "draft")["psAssessmentXML"]);
                host.Send("pick RATING 1");
                host.Send("type VC_Editor Nice");
                host.Do("tap btnSubmit", "(Page VisitDone)");
                var review = SoapCalls.WaitFor(_server, "saveReview", p => p["psDate"] != "draft");
                Assert.Matches(@"^\d\d/\d\d/\d{4}$", review["psDate"]);
                Assert.Equal(
                    "<answers><answer><questionCode>RATING</questionCode><oid>Q-RATING</oid><answerType>CComboBox</answerType><answerNum>1</answerNum><code>GOOD</code><answerDescription>Good</answerDescription></answer>" +
                    "<answer><questionCode>NOTE</questionCode><oid>Q-NOTE</oid><answerType>CTextBox</answerType><answerNum>1</answerNum><code></code><answerDescription>Nice</answerDescription></answer></answers>",
                    review["psAssessmentXML"]);
            }
        }
    }
}
