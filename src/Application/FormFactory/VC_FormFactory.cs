using System;
using System.Collections.Generic;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using Xamarin.Forms;
using Page = LandeTec.Ui.Dynamic.Page;

namespace LandeTec.Application.FormFactory
{
    /// <summary>
    /// The page's assessment form: builds the questions from a template or reply, keeps their
    /// views and answers, and scores them.
    /// </summary>
    public class VC_FormFactory
    {
        const string TODO = "The form engine";

        public static int DefaultWidth = 300;

        public Page page { get; private set; }
        public string vOID;
        public string AssessmentTitle;
        public string AssessmentForm;
        public int answerNum;

        public Dictionary<string, List<View>> AwnssersViews = new Dictionary<string, List<View>>();
        public Dictionary<string, VC_StackLayout> storedSections = new Dictionary<string, VC_StackLayout>();
        public Dictionary<string, List<string>> SectionsItemOids = new Dictionary<string, List<string>>();
        public Dictionary<string, View> QuestionViews = new Dictionary<string, View>();
        public Dictionary<string, MetaData> QuestionFormLogic = new Dictionary<string, MetaData>();
        public Dictionary<string, ViewWrapper> StoredViews = new Dictionary<string, ViewWrapper>();
        public List<VC_Panel> Panels = new List<VC_Panel>();

        public VC_FormFactory(Page page)
        {
            this.page = page;
        }

        public void StoreView(string code, ViewWrapper view) { throw new NotImplementedException(TODO); }
        public bool IsFormValid { get { throw new NotImplementedException(TODO); } }
        public IEnumerable<string> getMissingAwnsserslist() { throw new NotImplementedException(TODO); }
        public bool LoadQuestionResponse(string xml) { throw new NotImplementedException(TODO); }
        public void setPreAnswers(string xml, Dictionary<string, string> details) { throw new NotImplementedException(TODO); }
        public void ClearForm() { throw new NotImplementedException(TODO); }
        public void UpdateDetails(Dictionary<string, string> details) { throw new NotImplementedException(TODO); }
        public void QuestionsToAdd(Dictionary<string, string> extra, string xml) { throw new NotImplementedException(TODO); }
        public void setupView(Dictionary<string, string> details, Dictionary<string, string> saveData, Page page) { throw new NotImplementedException(TODO); }
        public VC_StackLayout getForm() { throw new NotImplementedException(TODO); }
        public string getFormXML() { throw new NotImplementedException(TODO); }
        public string getFormQuestionXML() { throw new NotImplementedException(TODO); }
        public int GetTotleFormScore() { throw new NotImplementedException(TODO); }
        public List<FormData> GetAllRawDataWithControlType(string controlType) { throw new NotImplementedException(TODO); }
        public string GetQuestionXMLNode(string controlType, Dictionary<string, string> dataNodes) { throw new NotImplementedException(TODO); }
        public string GetValue(string vOID) { throw new NotImplementedException(TODO); }
        public void HideShowQuestion(string code, bool show) { throw new NotImplementedException(TODO); }
        public void HideShowSection(string vOID, bool show) { throw new NotImplementedException(TODO); }
        public void HideShowSection() { throw new NotImplementedException(TODO); }
        public void UpdateDependency(object sender, EventArgs e = null) { throw new NotImplementedException(TODO); }
        public void OnButtonClicked(object sender, EventArgs e) { throw new NotImplementedException(TODO); }
        public void OnURIButtonClicked(object sender, EventArgs e) { throw new NotImplementedException(TODO); }
        public void OnChange(object sender, TextChangedEventArgs e) { throw new NotImplementedException(TODO); }
        public void OnChangeSearch(object sender, TextChangedEventArgs e) { throw new NotImplementedException(TODO); }
        public void OnPickerClicked(object sender, EventArgs e) { throw new NotImplementedException(TODO); }
        public void OnSelection(object sender, SelectedItemChangedEventArgs e) { throw new NotImplementedException(TODO); }
        public void OnTapped(object sender, EventArgs e) { throw new NotImplementedException(TODO); }
        public void FormAction(string[] prams) { throw new NotImplementedException(TODO); }
        public void UnFocus() { throw new NotImplementedException(TODO); }
        public void UpdatePageScoreLabel() { throw new NotImplementedException(TODO); }
        public void UpdateQuestion(string psAssessmentXml) { throw new NotImplementedException(TODO); }
        public void UpdateSummary(string html) { throw new NotImplementedException(TODO); }
    }
}
