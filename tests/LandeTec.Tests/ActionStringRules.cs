/*
 * Each test builds its action string inline: ActionList pairs the pieces split on "~" as action
 * and value, pairs each value again on ":" into sub-actions, and splits each sub-action value on
 * "," into parameters.
 */
using System;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.FormFactory;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>
    /// The metadata grammar every job's actions are read with (action~value, sub:value,
    /// p1,p2), its escapes, and the scoring letters of the form templates.
    /// </summary>
    public class ActionStringRules
    {
        [Fact]
        public void ThreeLevels_AreReadIntoActionsSubActionsAndParameters()
        {
            // Split on "~", this gives onClick and meta; meta's value "config:type,textbox" pairs
            // into one sub-action, config, with two parameters.
            var actions = new ActionList("onClick~send:x,saveNote,psNote,txtNote:setPage:Done~meta~config:type,textbox");

            Assert.Equal(new[] { "onClick", "meta" }, actions.Raw.Keys);
            SubActionList onClick = actions.GetSubActions("onClick");
            Assert.Equal(new[] { "x", "saveNote", "psNote", "txtNote" }, onClick.GetSubAction("send"));
            Assert.Equal(new[] { "Done" }, onClick.GetSubAction("setPage"));
            // An action that is absent still gives a sub-action list, on which SubAction reports
            // load as missing rather than throwing.
            Assert.False(actions.GetSubActions("update").SubAction("load"));
        }

        [Theory]
        [InlineData("onClick~setPage:Done~meta")]          // odd count of actions
        [InlineData("onClick~setPage:Done:send")]         // odd count of sub-actions
        [InlineData("onClick~send:x,saveNote,psNote")]    // odd count of parameters
        public void OddCounts_AreRejected(string data)
        {
            Assert.Throws<ArithmeticException>(() => new ActionList(data));
        }

        [Fact]
        public void Escapes_RestoreColonAndComma()
        {
            // ActionRoute leaves the escapes in place, so the URL's colon and comma are not taken
            // as separators; decodeCommen turns them back into characters afterwards.
            string value = ActionRoute.GetSubActions("openuri:https&colon//example.org/a&Commab")["openuri"];
            Assert.Equal("https://example.org/a,b", Actions.decodeCommen(value));
        }

        [Theory]
        [InlineData("s", ScoreCalculatedBy.Sum)]
        [InlineData(" M ", ScoreCalculatedBy.Highest)]
        [InlineData("c", ScoreCalculatedBy.Count)]
        [InlineData("x", ScoreCalculatedBy.Skip)]
        public void ScoreLetters_PickTheScoringRule(string letter, ScoreCalculatedBy expected)
        {
            // The " M " case shows the letter is trimmed and matched regardless of case.
            Assert.Equal(expected, AssessmentQuestionScore.SetCalculatedBy(letter));
        }
    }
}
