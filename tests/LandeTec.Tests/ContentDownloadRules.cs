using System;
using LandeTec.nodes;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The page rows behind the content download: sendCode's rows are stored only when every required field has text (InstallAppNode.isValid).</summary>
    public class ContentDownloadRules
    {
        /// <summary>
        /// Baseline row with text in every required field. config and pages_lastUpdate are left
        /// empty to show they are not required, and each test changes one field from here.
        /// </summary>
        private static InstallAppNode Page() => new InstallAppNode
        {
            appList_id = "101", appList_name = "Ops", appList_description = "Operations", page_id = "10101",
            page_server = "1", page_version = "1", page_idclient = "11", page_name = "Login",
            page_page = "<Page Title=\"Login\" />", appList_appList_id = "101", config = "", pages_lastUpdate = "",
        };

        [Theory]
        [InlineData(null, "", true)]                 // config and pages_lastUpdate are not required
        [InlineData("page_name", "", false)]
        [InlineData("page_page", "   ", false)]
        [InlineData("appList_appList_id", "", false)]
        public void APageRow_IsStoredOnlyWhenEveryRequiredFieldHasText(string field, string value, bool valid)
        {
            var node = Page();
            // A null field name leaves the baseline untouched, which must be valid.
            if (field != null)
                typeof(InstallAppNode).GetField(field).SetValue(node, value);

            Assert.Equal(valid, node.isValid());
        }

        [Fact]
        public void AMissingRequiredField_Throws_SoTheStepFails()
        {
            var node = Page();
            // Null, unlike empty or blank text, makes isValid throw instead of returning false.
            node.page_version = null;

            Assert.Throws<NullReferenceException>(() => node.isValid());
        }
    }
}
