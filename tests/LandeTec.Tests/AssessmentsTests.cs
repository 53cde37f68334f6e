using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>
    /// An assessment built from the content server's form template and the data server's
    /// questions (stubs/Server/data/templates): dependencies show and hide a question and a section,
    /// the score follows the scoring rules, a missing mandatory answer is listed, and submiteform
    /// sends the answers XML.
    /// </summary>
    public class AssessmentsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public AssessmentsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void DemoAssessment_ShowsHidesScoresListsMissingAnswersAndSubmits()
        {
            using (var host = _server.StartHost("activation_code=DEMO1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser demo");
                host.Send("type txtPass demo1");
                host.Do("tap Login", "(Page Main)");
                host.Do("tap btnAssess", "(Page Assessment)");

                // popupmenu with one option → PopupToForm → setupView: getAssessment's questions,
                // each laid out by the template assessmentDemo, into formView.
                string form = host.Do("tap btnStart", "label VC_Label \"Total score: 0\"");
                Assert.Contains("label VC_Label \"* Do you smoke?\"", form);
                Assert.Contains("picker EXERCISE \"How often do you exercise?\" [  | Never | Sometimes | Often] = none", form);
                Assert.Contains("check VC_CheckBox [ ] \"Chest pain\"", form);
                Assert.DoesNotContain("How many a day?", form);
                Assert.DoesNotContain("Walking aids used", form);

                // Mandatory answers: the unanswered one is listed, the dependent one only once shown.
                host.Do("tap btnSubmitAssessment", "\"The following mandatory fields need to be completed\" \"* Do you smoke?\\n");
                host.Send("answer OK");
                string smoker = host.Do("check VC_RadioStackLayout:0", "label VC_Label \"* How many a day?\"");
                Assert.Contains("entry VC_Entry \"\"", smoker);
                host.Do("tap btnSubmitAssessment", "\"The following mandatory fields need to be completed\" \"* How many a day?\\n");
                host.Send("answer OK");
                Assert.DoesNotContain("How many a day?", host.Do("check VC_RadioStackLayout:1", "radio VC_RadioStackLayout:1 (*)"));
                host.Do("check VC_RadioStackLayout:0", "label VC_Label \"* How many a day?\"");
                host.Send("type VC_Entry 12");

                // The section Devices shows once EXERCISE is Never (score 3, Highest of its options).
                Assert.Contains("label VC_Label \"Walking aids used\"", host.Do("pick EXERCISE 1", "label VC_Label \"Total score: 3\""));

                // Lifestyle (Sum): 3 + SYMPTOMS (Sum) 1 + 3; CONSENT (Skip, score 10) adds nothing.
                // Risk (Highest): FAMILY (Highest) 4 over ALCOHOL 2. Devices (Count): nothing.
                host.Send("check VC_CheckBox#1");
                host.Send("check VC_CheckBox#3");
                host.Send("check CONSENT");
                host.Send("check VC_CheckBox#4");
                host.Send("check VC_CheckBox#6");
                host.Send("pick ALCOHOL 3");
                host.Send("check VC_CheckBox#7");
                host.Do("check VC_CheckBox#8", "label VC_Label \"Total score: 11\"");

                host.Send("tap btnSubmitAssessment");
                string sent = SavedAssessment();
                Assert.Equal(
                    "<answers>" +
                    Answer("SMOKE", "COptionButton", 1, "Yes", "true") +
                    Answer("SMOKENUM", "CTextBox", 1, "", "12") +
                    Answer("EXERCISE", "CComboBox", 1, "NEVER", "Never") +
                    Answer("SYMPTOMS", "CTable", 1, "COUGH", "Cough") +
                    Answer("SYMPTOMS", "CTable", 2, "CHEST", "Chest pain") +
                    Answer("CONSENT", "CCheckBox", 1, "", "true") +
                    Answer("FAMILY", "CTable", 1, "DIAB", "Diabetes") +
                    Answer("FAMILY", "CTable", 2, "STROKE", "Stroke") +
                    Answer("ALCOHOL", "CComboBox", 1, "LOTS", "Lots") +
                    Answer("AIDS", "CTable", 1, "STICK", "Stick") +
                    Answer("AIDS", "CTable", 2, "FRAME", "Frame") +
                    "</answers>", sent);

                // Only what is shown is scored: SMOKEKIND (2) stops counting once SMOKE No hides it.
                host.Do("pick SMOKEKIND 1", "label VC_Label \"Total score: 13\"");
                host.Do("check VC_RadioStackLayout:1", "label VC_Label \"Total score: 11\"");
            }
        }

        private static string Answer(string question, string type, int num, string code, string description) =>
            $"<answer><questionCode>{question}</questionCode><oid>Q-{question}</oid><answerType>{type}</answerType>" +
            $"<answerNum>{num}</answerNum><code>{code}</code><answerDescription>{description}</answerDescription></answer>";

        /// <summary>psAssessmentXML of the saveAssessment call the data server recorded.</summary>
        private string SavedAssessment()
        {
            var deadline = DateTime.UtcNow + HostSession.DefaultTimeout;
            while (true)
            {
                using (var calls = JsonDocument.Parse(_server.Received("soap")))
                {
                    var save = calls.RootElement.EnumerateArray().FirstOrDefault(c => c.GetProperty("method").GetString() == "saveAssessment");
                    if (save.ValueKind != JsonValueKind.Undefined)
                        return save.GetProperty("params").GetProperty("psAssessmentXML").GetString();
                }
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("no saveAssessment call: " + _server.Received("soap"));
                Thread.Sleep(200);
            }
        }
    }
}
