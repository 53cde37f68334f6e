using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Saved page values (save, picker saveValue, saveKey, saveNodeKey, saveRadio, saveAllChecks, saveXML, a stored
    /// assessment through loadStored and loadDB) come back into the views and the sent data, also after a restart.</summary>
    public class SavePageDataTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SavePageDataTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SavedValuesComeBack_InTheViewsAndTheSentData()
        {
            using (var first = _server.StartHost("activation_code=JOBC1"))
            {
                SignIn(first);
                // Visit's picker: onClick~save:mood and saveValue; VisitDone's label: update~getSaveDispay of Visit's mood.
                first.Do("tap btnVisit", "[Happy | Calm | Upset]");
                first.Send("type txtName Mrs Smith");
                first.Send("pick pkMood 1");
                first.Do("tap btnSend", "label lblMood \"C\"");
                Assert.Equal("C", SoapCalls.WaitFor(_server, "recordVisit")["psMood"]);
                first.Do("tap btnBack", "(Page Visit)");
                first.Do("tap btnBack", "(Page Main)");
                // Shown again (loaded again after 2 s), the refilled picker keeps its choice and the kept value.
                for (int i = 0; i < 2; i++)
                {
                    first.Send("wait 2");
                    first.Do("tap btnVisit", "(Page Visit)");
                    first.Do("tap btnBack", "(Page Main)");
                }
                first.Do("tap btnVisit", "picker pkMood \"Mood\" [Happy | Calm | Upset] = \"Calm\"");
                first.Do("tap btnSend", "label lblMood \"C\"");
                Assert.Equal("C", SoapCalls.WaitFor(_server, "recordVisit", count: 2)["psMood"]);
                first.Do("tap btnBack", "(Page Visit)");
                first.Do("tap btnBack", "(Page Main)");

                // Rounds: the ticked rows are kept under Main's saveNodeKey and ticked again when the
                // page is shown again; saveRadio keeps the risk answered.
                first.Do("tap btnRounds", "row 1: \"Medication \"");
                first.Send("select VC_ListView 0");
                first.Send("select VC_ListView 1");
                first.Do("tap Label", "radio VC_RadioStackLayout:0 ( ) \"Yes\"");
                first.Send("check VC_RadioStackLayout:0");
                first.Do("tap btnBack", "(Page Main)");
                first.Do("tap btnRounds", "row 1: \"Medication \"");
                first.Send("tap btnSendRounds");
                var rounds = SoapCalls.WaitFor(_server, "saveRounds");
                Assert.Equal("T1-T2", rounds["psTasks"]);
                Assert.Equal("Y", rounds["psRisks"].Trim());
                first.Do("tap btnBack", "(Page Main)");

                // Care: no task chosen yet, so the label (still its default text) and the empty need are left out of the XML.
                first.Do("tap btnCare", "row 1: \"Medication \"");
                first.Do("tap btnSendCare", "(Page Care)");
                Assert.Equal("<care></care>", SoapCalls.WaitFor(_server, "saveCare")["psCareXML"]);
                // A task chosen: setOnClick~key:task:saveKey:task keeps it for the page.
                first.Do("select VC_ListView 1", "label lblTask \"Medication \"");
                // saveAllChecks: the ticked rows' ids joined by "+", shown by update~getSave.
                first.Do("select VC_ListView#2 0", "(Page Care)");
                first.Do("select VC_ListView#2 1", "(Page Care)");
                first.Do("tap btnKeepTasks", "label lblTasks \"T1+T2\"");
                first.Do("tap btnBack", "(Page Main)");

                // A review submitted off line is stored; the Reviews list adds it (loadStored), and
                // opening it puts its answers back in the form (loadDB), which then sends them.
                first.Do("tap btnReview", "picker RATING");
                first.Send("pick RATING 2");
                first.Send("type VC_Editor Too short");
                first.Send("offline");
                first.Do("tap btnSubmit", "(Page VisitDone)");
                first.Send("online");
                first.Do("tap btnBack", "(Page Visit)");
                first.Do("tap btnBack", "(Page Main)");
                first.Do("tap btnDrafts", "row 0: \"Visit review\"");
                string draft = first.Do("select VC_ListView 0", "(Page DraftView)");
                Assert.Contains("picker RATING \"How was the visit?\" [  | Good | Poor] = \"Poor\"", draft);
                Assert.Contains("editor VC_Editor \"Too short\"", draft);
                first.Do("tap btnSubmit", "(Page Drafts)");
                Assert.Contains("<answerDescription>Too short</answerDescription>", SoapCalls.WaitFor(_server, "saveReview")["psAssessmentXML"]);
                // Sent, it is no longer listed as stored (HasSent); the list loads again after 2 s.
                first.Do("tap btnBack", "(Page Main)");
                first.Send("wait 2");
                Assert.DoesNotContain("Visit review", first.Do("tap btnDrafts", "| \"R-1 \""));
                Assert.Equal(0, first.Quit());

                // Started again on the same files: the kept values are shown and sent again.
                using (var again = HostSession.Start(first.Home, _server.ContentServerUrl))
                {
                    SignIn(again);
                    again.Do("tap btnVisit", "picker pkMood \"Mood\" [Happy | Calm | Upset] = \"Calm\"");
                    again.Do("tap btnBack", "(Page Main)");
                    again.Do("tap btnCare", "label lblTask \"Medication \"");
                    again.Send("type txtNeed Stairs");
                    again.Do("tap btnSendCare", "(Page Care)");
                    Assert.Equal("<care><lblTask>T2</lblTask><txtNeed>Stairs</txtNeed></care>",
                        SoapCalls.WaitFor(_server, "saveCare", p => p["psCareXML"].Contains("Stairs"))["psCareXML"]);
                }
            }
        }

        private static void SignIn(HostSession host)
        {
            host.WaitFor("(Page Login)");
            host.Send("type txtUser clerk");
            host.Send("type txtPass clerk1");
            host.Do("tap Login", "(Page Main)");
        }
    }
}
