/*
 * Builds an assessment form from question XML and turns the answers back into XML, a
 * missing-answer list and a score. The questions come from a data server call, from given XML or
 * from a later LoadQuestionResponse. Each question element becomes a FormData in RawData and a
 * view from LayoutQuestionFactory, which is placed in the form stack or in its section. Answers
 * are read back from the views listed in AwnssersViews, and visibility from StoredViews,
 * storedSections and AssessmentSections. Answers that arrive through setPreAnswers or
 * UpdateQuestion are kept in ExistingAnswers and merged into each question as it is built, so
 * loading them after the questions rebuilds the whole form. The isBuilding and isUpdating flags
 * make UpdateDependency run once after a build rather than on every change event raised while
 * controls are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using Xamarin.Forms;
using Page = LandeTec.Ui.Dynamic.Page;

namespace LandeTec.Application.FormFactory
{
    using Utilities = LandeTec.GarneLorMods.Utilities;

    /// <summary>
    /// The page's assessment form: builds the questions from a template or reply, keeps their
    /// views and answers, and scores them.
    /// </summary>
    public class VC_FormFactory
    {
        /// <summary>
        /// Element names read from or written to the question and answer XML; GetElements matches
        /// them by local name, so namespace prefixes make no difference.
        /// </summary>
        public const string DEFAULT_QUESTION_NODE = "question";
        public const string DEFAULT_EXTRA_QUESTION_NODE = "extraQuestion";
        public const string DEFAULT_ROOT_NODE = "answers";
        public const string QUESTIONS_ROOT_NODE = "questions";
        public const string ANSWER_NODE = "answer";
        public const string QUESTION_CODE_NODE = "questionCode";
        public const string ANSWER_NUM_NODE = "answerNum";
        public const string SECTION_NODE = "section";
        public const string DEPENDENT_ANSWER_NODE = "myDependentAnswer";
        public const string DEPENDENT_DEF_NODE = "myParentDependentQuestion";
        public const string EXISTING_ANSWER_NODE = "myExistingAnswer";
        /// <summary>
        /// Used when the details carry no template: each question is its control in a stack.
        /// </summary>
        public const string DEFAULT_TEMPLATE = "<template><stacklayout><control /></stacklayout></template>";

        public static int DefaultWidth = 300;

        /// <summary>
        /// Replaced by setupView whenever it is given a page; otherwise the constructor's page
        /// stays.
        /// </summary>
        public Page page { get; private set; }
        /// <summary>
        /// Taken from the vOID child of the first assessment version element in a loaded reply; a
        /// reply without one leaves the previous value.
        /// </summary>
        public string vOID;
        public string AssessmentTitle;
        /// <summary>
        /// Set by LoadQuestionResponse once the XML parses and has no WebError, before building;
        /// the clear action and answer loads rebuild the form from it.
        /// </summary>
        public string AssessmentForm;
        // The StoredAssessmentTable row loadDB put in the form; 0 when none.
        public int StoredId;
        /// <summary>
        /// Running number for answer elements: getFormXML sets it to 1 before each question and
        /// GetQuestionXMLNode adds one per answer, so numbering restarts with every question.
        /// </summary>
        public int answerNum;

        /// <summary>
        /// The answer views of each question by its ViewCode; one question may have several (check
        /// boxes, a date and a time, two entries). GetAnswers, FindRaw and the mandatory check read
        /// these lists; the code here only reads and clears them.
        /// </summary>
        public Dictionary<string, List<View>> AwnssersViews = new Dictionary<string, List<View>>();
        /// <summary>
        /// Section layouts by section vOID; PlaceQuestion moves a question into one when its
        /// SectionOID matches, and IsShown and HideShowSection(vOID, show) use their visibility.
        /// </summary>
        public Dictionary<string, VC_StackLayout> storedSections = new Dictionary<string, VC_StackLayout>();
        /// <summary>
        /// Passed untouched to EventScoring along with the shown stored views.
        /// </summary>
        public Dictionary<string, List<string>> SectionsItemOids = new Dictionary<string, List<string>>();
        public Dictionary<string, View> QuestionViews = new Dictionary<string, View>();
        /// <summary>
        /// Cache of template metadata by name, filled by GetFormLogic and emptied with the views on
        /// every rebuild.
        /// </summary>
        public Dictionary<string, MetaData> QuestionFormLogic = new Dictionary<string, MetaData>();
        /// <summary>
        /// One wrapper per question code, set through StoreView; its visibility decides IsShown and
        /// which views count in the score.
        /// </summary>
        public Dictionary<string, ViewWrapper> StoredViews = new Dictionary<string, ViewWrapper>();
        public List<VC_Panel> Panels = new List<VC_Panel>();

        /// <summary>
        /// A copy owned by the form, so UpdateDetails never changes the caller's dictionary. It is
        /// also given by reference to each LayoutQuestionFactory.
        /// </summary>
        Dictionary<string, string> Details = new Dictionary<string, string>();
        /// <summary>
        /// Parameters for the data server method named by the "method" detail.
        /// </summary>
        Dictionary<string, string> SaveData = new Dictionary<string, string>();
        // One entry per question built, in the order of the question XML.
        List<FormData> RawData = new List<FormData>();
        /// <summary>
        /// Question nodes from QuestionsToAdd; every build appends them after the form's own
        /// questions, including rebuilds from AssessmentForm.
        /// </summary>
        List<XmlNode> ExtraQuestions = new List<XmlNode>();
        /// <summary>
        /// Lets a QuestionsToAdd list survive exactly one setupView: that call keeps the list and
        /// resets this flag, so the next setupView empties it.
        /// </summary>
        bool extraQuestionsAdded = false;
        // Answers to show when the questions are (re)built, by question code.
        Dictionary<string, Dictionary<string, string>> ExistingAnswers = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Keyed by section code, or by the section's number as text when the code is empty.
        /// </summary>
        Dictionary<string, AssessmentSection> AssessmentSections = new Dictionary<string, AssessmentSection>();
        /// <summary>
        /// Only created for a sectioned form; the section taps scroll its ScrollView, and nothing
        /// happens while that is null.
        /// </summary>
        QuestionFactory questionFactory;
        /// <summary>
        /// Created again on each load so it sees the current template details.
        /// </summary>
        LayoutQuestionFactory layoutFactory;
        /// <summary>
        /// The one root getForm returns. Rebuilds replace its children but keep the object, so a
        /// page holding it shows each new build.
        /// </summary>
        VC_StackLayout formView = new VC_StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Exists only when the details have addTotalScore; while null, UpdatePageScoreLabel does
        /// nothing.
        /// </summary>
        VC_Label scoreLabel;
        // Building and answering fire the controls' change events; dependencies are evaluated once
        // afterwards instead, and not again from the visibility changes they make.
        bool isBuilding = false;
        /// <summary>
        /// Set while UpdateDependency runs, so visibility changes it makes don't start it again.
        /// </summary>
        bool isUpdating = false;

        public VC_FormFactory(Page page)
        {
            this.page = page;
        }

        /// <summary>
        /// The DisplayQuestions detail names the question element; when it is missing or empty,
        /// "question" is used.
        /// </summary>
        string QuestionNodeName
        {
            get
            {
                return Details.ContainsKey("DisplayQuestions") && !string.IsNullOrEmpty(Details["DisplayQuestions"]) ? Details["DisplayQuestions"] : DEFAULT_QUESTION_NODE;
            }
        }

        #region Setup and load

        /// <summary>
        /// Starts a new form from the details the page built. With a method the questions are
        /// fetched from the data server with saveData as its parameters; with xml they are read
        /// from it; otherwise they come later through DisplayQuestions. The built form is put in
        /// the view named by toUpdate.
        /// </summary>
        public void setupView(Dictionary<string, string> details, Dictionary<string, string> saveData, Page page)
        {
            if (page != null)
                this.page = page;

            // ClearForm also drops ExistingAnswers, so answers given through setPreAnswers before
            // this call are lost; give them afterwards.
            ClearForm();
            Details = new Dictionary<string, string>(details);
            SaveData = saveData ?? new Dictionary<string, string>();
            // A QuestionsToAdd call made just before this keeps its list for this load only;
            // otherwise the list is emptied.
            if (!extraQuestionsAdded)
                ExtraQuestions.Clear();
            extraQuestionsAdded = false;

            if (Details.ContainsKey("title"))
                AssessmentTitle = Details["title"];

            bool loaded = false;
            // A non-empty method wins over an xml detail; when neither is present nothing is built
            // and the form stays empty.
            if (Details.ContainsKey("method") && !string.IsNullOrEmpty(Details["method"]))
            {
                // The returned flag alone decides whether the toUpdate view is refreshed.
                loaded = new VcareCore().questionResponce(Details["method"], SaveData, this);
            }
            else if (Details.ContainsKey("xml"))
            {
                loaded = LoadQuestionResponse(Details["xml"]);
            }

            // The page view is refreshed only after a successful load, and only when toUpdate is
            // given.
            if (loaded && Details.ContainsKey("toUpdate"))
            {
                this.page.updateForm(Details["toUpdate"]);
            }
        }

        /// <summary>
        /// Keeps the details for the next load. Template names ("template", "stt") are read from
        /// the form templates, as the page does for updateView.
        /// </summary>
        public void UpdateDetails(Dictionary<string, string> details)
        {
            foreach (string key in details.Keys)
            {
                string value = details[key];
                // A value that starts with "<" is inline markup and is kept as it is; any other
                // template or stt value is a template name, looked up, and its template and page
                // parts stored.
                if ((key == "template" || key == "stt") && !value.TrimStart().StartsWith("<"))
                {
                    Dictionary<string, string> template = DatabaseHelper.Instance.getFromTemplate(value);
                    if (template.ContainsKey("template"))
                        Details["template"] = template["template"];
                    if (template.ContainsKey("page"))
                        Details["page"] = template["page"];
                    // The name itself is not stored, and an stt name ends up under the "template"
                    // key.
                    continue;
                }
                Details[key] = value;
                // As setupView does: the title names an assessment stored off line.
                if (key == "title")
                    AssessmentTitle = value;
            }
        }

        /// <summary>
        /// Extra questions for the next setupView: the elements of xml named by extra's "node"
        /// (default "extraQuestion"), built after the form's own questions.
        /// </summary>
        public void QuestionsToAdd(Dictionary<string, string> extra, string xml)
        {
            // Replaces any earlier list; if the XML can't be read, the list stays empty but the
            // flag is still set.
            ExtraQuestions.Clear();
            extraQuestionsAdded = true;
            string nodeName = extra.ContainsKey("node") ? extra["node"] : DEFAULT_EXTRA_QUESTION_NODE;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                // Search includes the root itself, so a document whose root is the named element
                // yields just that root plus any nested ones.
                ExtraQuestions.AddRange(GetElements(doc.DocumentElement, nodeName));
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class VC_FormFactory", "Method QuestionsToAdd failed to read the extra questions: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the questions from a data server reply (or any XML holding question elements).
        /// Returns false when the reply can't be read or is a WebError; the form is then left
        /// as it was.
        /// </summary>
        public bool LoadQuestionResponse(string xml)
        {
            // Empty input changes nothing and returns false.
            if (string.IsNullOrEmpty(xml))
                return false;

            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class VC_FormFactory", "Method LoadQuestionResponse failed to read the questions: " + ex.Message, ex);
                return false;
            }
            // A WebError element anywhere in the reply rejects it before anything is cleared.
            if (GetElements(doc.DocumentElement, "WebError").Count > 0)
                return false;

            // Only views and built data are cleared; ExistingAnswers stays so BuildQuestion can
            // show those answers again.
            ClearViews();
            // Stored before building, so it is kept even if building then throws.
            AssessmentForm = xml;
            XmlNode version = GetElements(doc.DocumentElement, FormConstants.ASSESSMENT_VERSION).FirstOrDefault();
            if (version != null && ChildText(version, "vOID") != null)
                vOID = ChildText(version, "vOID");

            // Without a template detail each question is just its control in a stack.
            string template = Details.ContainsKey("template") && !string.IsNullOrEmpty(Details["template"]) ? Details["template"] : DEFAULT_TEMPLATE;
            // Gets the same Details dictionary, not a copy, so later UpdateDetails changes reach
            // it.
            layoutFactory = new LayoutQuestionFactory(this, page) { Details = Details };

            // While set, UpdateDependency returns at once, even when filling the controls raises
            // their change events.
            isBuilding = true;
            try
            {
                // Added before any question so the total shows at the top.
                if (Details.ContainsKey("addTotalScore"))
                {
                    scoreLabel = new VC_Label { FontSize = 16, TextColor = LayoutFactory.getColor("#6696C8") };
                    formView.Children.Add(scoreLabel);
                }

                if (Details.ContainsKey("hasSections") && GarnelorXamarinApplication.strEq(Details["hasSections"], "true", true))
                {
                    BuildSections(doc.DocumentElement, template);
                }
                else
                {
                    // Every question element in the reply, in document order, including any nested
                    // inside other elements.
                    foreach (XmlNode questionNode in GetElements(doc.DocumentElement, QuestionNodeName))
                    {
                        FormData raw = BuildQuestion(questionNode, template, out VC_StackLayout view);
                        PlaceQuestion(raw, view);
                    }
                }

                // Extra questions follow in both layouts; in a sectioned form they are placed by
                // PlaceQuestion and do not join any AssessmentSection.
                foreach (XmlNode questionNode in ExtraQuestions)
                {
                    FormData raw = BuildQuestion(questionNode, template, out VC_StackLayout view);
                    PlaceQuestion(raw, view);
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class VC_FormFactory", "Method LoadQuestionResponse failed to build the questions: " + ex.Message, ex);
                // On failure the finally block still clears isBuilding, but dependencies are not
                // evaluated and the views built so far stay.
                return false;
            }
            finally
            {
                isBuilding = false;
            }

            // One pass over dependencies, section visibility and score once every question exists.
            UpdateDependency(this);
            return true;
        }

        /// <summary>
        /// Answers from a data server reply (answer elements, or the elements named by the details'
        /// "nodename") are shown in the questions; before the questions exist they are kept for
        /// their load.
        /// </summary>
        public void setPreAnswers(string xml, Dictionary<string, string> details)
        {
            // Null details or no nodename means the standard answer elements are read.
            string nodeName = details != null && details.ContainsKey("nodename") ? details["nodename"] : ANSWER_NODE;
            LoadAnswers(xml, nodeName);
        }

        /// <summary>
        /// Answers saved from getFormXML (an offline assessment) are shown in the questions.
        /// </summary>
        public void UpdateQuestion(string psAssessmentXml)
        {
            LoadAnswers(psAssessmentXml, ANSWER_NODE);
        }

        /// <summary>
        /// Empties the form: its questions, views and answers. The details stay for the next load.
        /// </summary>
        public void ClearForm()
        {
            ClearViews();
            ExistingAnswers.Clear();
        }

        void ClearViews()
        {
            AwnssersViews.Clear();
            storedSections.Clear();
            SectionsItemOids.Clear();
            QuestionViews.Clear();
            QuestionFormLogic.Clear();
            StoredViews.Clear();
            Panels.Clear();
            RawData.Clear();
            AssessmentSections.Clear();
            questionFactory = null;
            scoreLabel = null;
            formView.Children.Clear();
        }

        public VC_StackLayout getForm()
        {
            return formView;
        }

        /// <summary>
        /// Leaf children become FirstLvlNodes, and the first element of a name wins. The three
        /// special children become dictionaries of their own leaf children. Other elements that
        /// have children are skipped.
        /// </summary>
        FormData BuildQuestion(XmlNode questionNode, string template, out VC_StackLayout view)
        {
            var raw = new FormData { XML = questionNode };
            foreach (XmlNode child in questionNode.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                if (GarnelorXamarinApplication.strEq(child.LocalName, DEPENDENT_ANSWER_NODE, true))
                    raw.MyDependentAnswer = GetLeaves(child);
                else if (GarnelorXamarinApplication.strEq(child.LocalName, DEPENDENT_DEF_NODE, true))
                    raw.MyDependentDef = GetLeaves(child);
                else if (GarnelorXamarinApplication.strEq(child.LocalName, EXISTING_ANSWER_NODE, true))
                    raw.MyExistingAnswer = GetLeaves(child);
                else if (!HasElements(child) && !raw.FirstLvlNodes.ContainsKey(child.LocalName))
                    raw.FirstLvlNodes.Add(child.LocalName, child.InnerText);
            }
            // Kept answers override, key by key, those the question XML itself carried.
            if (ExistingAnswers.ContainsKey(raw.ViewCode))
            {
                foreach (var answer in ExistingAnswers[raw.ViewCode])
                    raw.MyExistingAnswer[answer.Key] = answer.Value;
            }

            // RawData keeps build order, which getFormXML, getFormQuestionXML and the missing list
            // follow.
            RawData.Add(raw);
            view = layoutFactory.getView(template, raw);
            return raw;
        }

        /// <summary>
        /// A question of a section goes into that section's layout, others into the form. The
        /// question's layout has already been put in its section and taken back by the template's
        /// root, so the section keeps the whole question view instead.
        /// </summary>
        void PlaceQuestion(FormData raw, VC_StackLayout view)
        {
            if (!string.IsNullOrEmpty(raw.SectionOID) && storedSections.ContainsKey(raw.SectionOID))
            {
                VC_StackLayout section = storedSections[raw.SectionOID];
                // Iterates over a copy because children are moved while the loop runs.
                foreach (View child in view.Children.ToList())
                {
                    // Only a child actually found in the section is taken out and given back to
                    // the question view as parent; the others are left alone.
                    if (section.Children.Remove(child))
                        child.Parent = view;
                }
                section.Children.Add(view);
            }
            else
            {
                formView.Children.Add(view);
            }
        }

        /// <summary>
        /// hasSections: each section element is an AssessmentSection listed on the left, its
        /// question elements shown beside it.
        /// </summary>
        void BuildSections(XmlNode root, string template)
        {
            // A new section page builder on each load; the tap handlers below use it through the
            // closure.
            questionFactory = new QuestionFactory();
            foreach (XmlNode sectionNode in GetElements(root, SECTION_NODE))
            {
                var nodes = new QuestionNodes();
                nodes.popData(sectionNode);
                // SectionNumber is one more than the sections accepted so far, so after a section
                // with a repeated key is skipped, the next section gets the same number again.
                var section = new AssessmentSection
                {
                    Code = nodes.node.ContainsKey("code") ? nodes.node["code"] : "",
                    Tag = nodes.node.ContainsKey("vOID") ? nodes.node["vOID"] : "",
                    SectionNumber = AssessmentSections.Count + 1,
                    AssessmentQuestions = new Dictionary<string, AssessmentQuestion>(),
                    allVCExpressions = new List<VCExpression>(),
                    IsVisible = true
                };
                section.setupDependencyTypeFromRawData(nodes.node);
                section.ChildQuestionNodes = nodes.childNode;
                section.Section = new StackLayout();

                var title = new VC_Label { Text = nodes.node.ContainsKey(FormConstants.DESCRIPTION) ? nodes.node[FormConstants.DESCRIPTION] : section.Code, FontSize = 16 };
                section.OnClickview = new StackLayout { Padding = new Thickness(5) };
                section.OnClickview.Children.Add(title);
                var tap = new TapGestureRecognizer();
                // Scrolls the section's content to the top when its entry on the left is tapped;
                // the call is skipped if no ScrollView exists yet.
                tap.Tapped += (s, e) => questionFactory.ScrollView?.ScrollToAsync(section.Section, ScrollToPosition.Start, true);
                section.OnClickview.GestureRecognizers.Add(tap);

                // The questions of this section, including any deeper inside it; each is still
                // built and added to RawData like a flat question.
                foreach (XmlNode questionNode in GetElements(sectionNode, QuestionNodeName))
                {
                    FormData raw = BuildQuestion(questionNode, template, out VC_StackLayout view);
                    var questionNodes = new QuestionNodes();
                    questionNodes.popData(questionNode);
                    string code = raw.ViewCode;
                    // The first answer view becomes ControlView, and the options are the stored
                    // wrapper's distinct AssessmentItems, or none when the code has no stored
                    // view.
                    var question = new AssessmentQuestion
                    {
                        Code = code,
                        Tag = code,
                        ControlType = GetControlType(raw),
                        Mandatory = IsMandatory(raw),
                        toDisplay = view,
                        ControlView = AwnssersViews.ContainsKey(code) ? AwnssersViews[code].FirstOrDefault() : null,
                        AssessmentItems = StoredViews.ContainsKey(code) ? StoredViews[code].OptionsList.Values.Distinct().ToList() : new List<AssessmentItem>()
                    };
                    // Picker options carry no view of their own; they are selected through it.
                    foreach (AssessmentItem item in question.AssessmentItems.Where(i => i.view == null))
                        item.view = question.ControlView;
                    question.setupDependencyTypeFromRawData(questionNodes.node);
                    question.ChildQuestionNodes = questionNodes.childNode;
                    // A repeated code within one section keeps the first question; the later one
                    // is still built and stays in RawData.
                    if (!section.AssessmentQuestions.ContainsKey(code))
                        section.AssessmentQuestions.Add(code, question);
                }

                // Sections without a code are keyed by their number, so "3" for the third; a
                // repeated key drops the later section.
                string key = !string.IsNullOrEmpty(section.Code) ? section.Code : "" + section.SectionNumber;
                if (!AssessmentSections.ContainsKey(key))
                    AssessmentSections.Add(key, section);
            }
            // The whole sectioned page is a single child of the form, added after the optional
            // score label.
            formView.Children.Add(questionFactory.getPage(AssessmentSections));
            questionFactory.AddScrollViewToTextFields(AssessmentSections);
        }

        /// <summary>
        /// Unreadable XML is logged and leaves both the kept answers and the form as they were.
        /// </summary>
        void LoadAnswers(string xml, string nodeName)
        {
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class VC_FormFactory", "Method LoadAnswers failed to read the answers: " + ex.Message, ex);
                return;
            }

            // A fresh FormData's separator, so the joined codes are split the same way as every
            // question's.
            var separator = new FormData().Separator;
            foreach (XmlNode answer in GetElements(doc.DocumentElement, nodeName))
            {
                // An answer element without a questionCode child can't be matched and is skipped.
                string code = ChildText(answer, QUESTION_CODE_NODE);
                if (string.IsNullOrEmpty(code))
                    continue;
                if (!ExistingAnswers.ContainsKey(code))
                    ExistingAnswers.Add(code, new Dictionary<string, string>());
                Dictionary<string, string> existing = ExistingAnswers[code];

                // Several answers to one question (the ticked rows of a table) join their codes.
                string optionCode = ChildText(answer, "code");
                // For example, two answers to Q1 with codes A and B give "A" + separator + "B".
                // Kept answers aren't cleared here, so a second load appends its codes to those
                // already kept.
                if (!string.IsNullOrEmpty(optionCode))
                    existing["code"] = existing.ContainsKey("code") ? existing["code"] + separator + optionCode : optionCode;
                string description = ChildText(answer, "answerDescription");
                // The first description given for a question wins.
                if (description != null && !existing.ContainsKey("answerDescription"))
                    existing["answerDescription"] = description;
            }

            // Built questions are built again to show them.
            if (RawData.Count > 0 && !string.IsNullOrEmpty(AssessmentForm))
                LoadQuestionResponse(AssessmentForm);
        }

        #endregion

        #region Views

        /// <summary>
        /// A question's control is stored first; the layout holding it, stored later under the
        /// same code, becomes its label stack so both show and hide together. Anything else
        /// replaces the stored view.
        /// </summary>
        public void StoreView(string code, ViewWrapper view)
        {
            // The first view stored under a code is kept as it is.
            if (!StoredViews.ContainsKey(code))
            {
                StoredViews.Add(code, view);
                return;
            }
            ViewWrapper stored = StoredViews[code];
            // Storing the same wrapper again changes nothing.
            if (stored == view)
                return;
            // Same FormData, with the stored control found by walking up from it to the new view:
            // the new view is the question's holding layout. It becomes the label stack, and the
            // control wrapper stays.
            if (stored.FormData != null && stored.FormData == view.FormData && IsInside(stored.View, view.View))
            {
                stored.LabelStack = view.View;
                return;
            }
            StoredViews[code] = view;
        }

        /// <summary>
        /// Unknown codes are ignored.
        /// </summary>
        public void HideShowQuestion(string code, bool show)
        {
            if (StoredViews.ContainsKey(code))
            {
                StoredViews[code].IsVisible = show;
            }
        }

        public void HideShowSection(string vOID, bool show)
        {
            if (storedSections.ContainsKey(vOID))
            {
                storedSections[vOID].IsVisible = show;
            }
        }

        /// <summary>
        /// Shows the sections (hasSections) and their questions whose dependencies hold.
        /// </summary>
        public void HideShowSection()
        {
            // Each section and every one of its questions is re-evaluated, including questions of
            // a hidden section; IsShown still leaves those out through the section check.
            foreach (AssessmentSection section in AssessmentSections.Values)
            {
                // A hidden section hides both its content and its entry in the left-hand list.
                bool show = section.matchAnswerDependency(this);
                section.IsVisible = show;
                section.Section.IsVisible = show;
                section.OnClickview.IsVisible = show;
                foreach (AssessmentQuestion question in section.AssessmentQuestions.Values)
                {
                    question.ToDisplay.IsVisible = question.matchAnswerDependency(this);
                }
            }
        }

        /// <summary>
        /// Re-evaluates the dependent questions (on the pages the details' config lists, else this
        /// page) and the score after any answer changes.
        /// </summary>
        public void UpdateDependency(object sender, EventArgs e = null)
        {
            // Returns at once during a build or while another update runs; LoadQuestionResponse
            // calls this itself when the build ends.
            if (isBuilding || isUpdating)
                return;
            isUpdating = true;
            try
            {
                string[] config = Details.ContainsKey("config") ? ActionRoute.GetPrams(Details["config"]) : null;
                new FormDependences(this).UpdateDependences(config);
                // Visibility is set before the score, so the score counts only what is now shown.
                HideShowSection();
                UpdatePageScoreLabel();
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a control event that calls this can't
                // break the page.
                Utilities.Log("Error class VC_FormFactory", "Method UpdateDependency message: " + ex.Message, ex);
            }
            finally
            {
                isUpdating = false;
            }
        }

        public void UpdatePageScoreLabel()
        {
            if (scoreLabel != null)
            {
                // Reads as the addTotalScore text, a colon and the score, such as "Total: 7".
                scoreLabel.Text = Details["addTotalScore"] + ": " + GetTotleFormScore();
            }
        }

        public void UpdateSummary(string html)
        {
            // The form's own stored views are searched first, then the page's views; a missing
            // summaryTag looks up the empty key.
            string tag = Details.ContainsKey("summaryTag") ? Details["summaryTag"] : "";
            View view = null;
            if (StoredViews.ContainsKey(tag))
                view = StoredViews[tag].View;
            else if (page != null && page.viewlist.ContainsKey(tag))
                view = page.viewlist[tag];

            // Only a WebView takes the HTML; any other view under the tag is left alone.
            if (view is WebView webView)
            {
                webView.Source = new HtmlWebViewSource { Html = html };
            }
        }

        public void UnFocus()
        {
            // Unfocusing every answer and question view closes an open keyboard or picker before
            // the form is read or left.
            foreach (List<View> views in AwnssersViews.Values)
            {
                foreach (View view in views)
                    view.Unfocus();
            }
            foreach (View view in QuestionViews.Values)
                view.Unfocus();
        }

        #endregion

        #region Answers, validation, XML and score

        public List<FormData> GetAllRawDataWithControlType(string controlType)
        {
            // Null means all questions, as a new list.
            if (controlType == null)
                return RawData.ToList();
            // Case and spaces are ignored, so "Check Box" matches "checkbox".
            return RawData.Where(r => string.Compare(GetControlType(r).Replace(" ", ""), controlType.Replace(" ", ""), true) == 0).ToList();
        }

        /// <summary>
        /// The current answer of the question with that vOID (or code): the answer texts joined by
        /// "|", "" when unanswered.
        /// </summary>
        public string GetValue(string vOID)
        {
            // The question whose own VOID node holds this value is tried first, then one whose
            // ViewCode equals it.
            FormData raw = RawData.FirstOrDefault(r => r.FirstLvlNodes.ContainsKey(r.VOID) && r.FirstLvlNodes[r.VOID] == vOID)
                ?? RawData.FirstOrDefault(r => r.ViewCode == vOID);
            if (raw == null)
                return "";
            // For example, two ticked rows with texts A and B give "A|B"; an unknown code gives
            // "".
            return string.Join("|", GetAnswers(raw).Select(a => a.Value));
        }

        public bool IsFormValid
        {
            // Computed anew on each read from the current answers and visibility.
            get { return !getMissingAwnsserslist().Any(); }
        }

        /// <summary>
        /// The title of each shown mandatory question that has no answer.
        /// </summary>
        public IEnumerable<string> getMissingAwnsserslist()
        {
            var missing = new List<string>();
            foreach (FormData raw in RawData)
            {
                // Questions that aren't mandatory, have no answer views or are hidden are never
                // reported.
                if (!IsMandatory(raw) || !AwnssersViews.ContainsKey(raw.ViewCode) || !IsShown(raw))
                    continue;
                // Any non-empty answer text satisfies the question; a check box without a code
                // always gives "true" or "false", so it always counts as answered.
                if (GetAnswers(raw).Any(a => !string.IsNullOrEmpty(a.Value)))
                    continue;

                // The title is the node named by addTitle when the question has it, otherwise its
                // description node, otherwise its ViewCode.
                string titleNode = Details.ContainsKey("addTitle") && raw.FirstLvlNodes.ContainsKey(Details["addTitle"]) ? Details["addTitle"] : FormConstants.DESCRIPTION;
                missing.Add(raw.FirstLvlNodes.ContainsKey(titleNode) ? raw.FirstLvlNodes[titleNode] : raw.ViewCode);
            }
            return missing;
        }

        /// <summary>
        /// The answers of the shown questions: &lt;answers&gt; (or the details' rootnode) holding
        /// one answer element per answer, see GetQuestionXMLNode.
        /// </summary>
        public string getFormXML()
        {
            string root = Details.ContainsKey("rootnode") && !string.IsNullOrEmpty(Details["rootnode"]) ? Details["rootnode"] : DEFAULT_ROOT_NODE;
            string xml = "<" + root + ">";
            foreach (FormData raw in RawData)
            {
                string controlType = GetControlType(raw);
                // A question needs a control type and its Code node in FirstLvlNodes to be
                // written; hidden questions are left out.
                if (string.IsNullOrEmpty(controlType) || !raw.FirstLvlNodes.ContainsKey(raw.Code) || !IsShown(raw))
                    continue;
                // Numbering restarts at 1 for each question.
                answerNum = 1;
                xml += GetQuestionXMLNode(controlType, raw.FirstLvlNodes);
            }
            xml += "</" + root + ">";
            return xml;
        }

        /// <summary>
        /// The form's question elements as loaded, inside &lt;questions&gt;.
        /// </summary>
        public string getFormQuestionXML()
        {
            string xml = "<" + QUESTIONS_ROOT_NODE + ">";
            foreach (FormData raw in RawData)
            {
                // Every built question as loaded, extra ones and hidden ones included; answers
                // shown in the views are not written back into this XML.
                xml += raw.XML.OuterXml;
            }
            xml += "</" + QUESTIONS_ROOT_NODE + ">";
            return xml;
        }

        /// <summary>
        /// One answer element per answer of the question with dataNodes' code, numbered from
        /// answerNum:
        /// &lt;answer&gt;&lt;questionCode/&gt;&lt;oid/&gt;&lt;answerType/&gt;&lt;answerNum/&gt;&lt;code/&gt;&lt;answerDescription/&gt;&lt;/answer&gt;.
        /// </summary>
        public string GetQuestionXMLNode(string controlType, Dictionary<string, string> dataNodes)
        {
            // The question is looked up by the literal "code" entry of dataNodes; when none
            // matches, the result is empty.
            string code = dataNodes.ContainsKey("code") ? dataNodes["code"] : "";
            FormData raw = RawData.FirstOrDefault(r => r.ViewCode == code);
            if (raw == null)
                return "";

            string xml = "";
            // One answer element per answer pair, so two ticked rows starting from 1 give
            // answerNum 1 and 2. An unanswered question gives "".
            foreach (KeyValuePair<string, string> answer in GetAnswers(raw))
            {
                xml += "<" + ANSWER_NODE + ">";
                xml += ToXml(QUESTION_CODE_NODE, code);
                // The oid element is written only when dataNodes holds the question's VOID node.
                if (dataNodes.ContainsKey(raw.VOID))
                    xml += ToXml(raw.vOIDNodeName, dataNodes[raw.VOID]);
                // The element names come from the question's FormData, and only the question code
                // and answerNum use fixed names.
                xml += ToXml(raw.AnswerType, controlType);
                xml += ToXml(ANSWER_NUM_NODE, "" + answerNum++);
                xml += ToXml(raw.Code, answer.Key);
                xml += ToXml(raw.AnswerDescription, answer.Value);
                xml += "</" + ANSWER_NODE + ">";
            }
            return xml;
        }

        /// <summary>
        /// The score of what is shown: as the mandatory check and the answers XML, hidden
        /// questions and sections are left out.
        /// </summary>
        public int GetTotleFormScore()
        {
            // Stored views without FormData always count; views of hidden questions or sections
            // are dropped before scoring.
            return new EventScoring().GetScore(StoredViews.Where(v => v.Value.FormData == null || IsShown(v.Value.FormData)).ToDictionary(v => v.Key, v => v.Value), SectionsItemOids);
        }

        /// <summary>
        /// The question's answers as (code, text) pairs read from its answer views: the chosen
        /// radio or option, each ticked table row, a check box's true/false, the date and time, or
        /// the entered text (a two-part measurement joined by "/").
        /// </summary>
        List<KeyValuePair<string, string>> GetAnswers(FormData raw)
        {
            var answers = new List<KeyValuePair<string, string>>();
            // A question with no answer views has no answers.
            if (!AwnssersViews.ContainsKey(raw.ViewCode))
                return answers;

            var texts = new List<string>();
            string date = null, time = null;
            foreach (View view in AwnssersViews[raw.ViewCode])
            {
                if (view is VC_RadioStackLayout radio)
                {
                    // A radio group answers only when something is selected: its title and value.
                    if (radio.SelectedIndex > -1)
                        answers.Add(new KeyValuePair<string, string>(radio.GetTitle(), radio.GetValue()));
                }
                else if (view is VC_CheckBox check)
                {
                    // A check box with a code is a table row and answers only when ticked, with
                    // its code and DefaultText. A check box without a code always answers, with
                    // its value and "true" or "false".
                    if (!string.IsNullOrEmpty(check.code))
                    {
                        if (check.Checked)
                            answers.Add(new KeyValuePair<string, string>(check.code, check.DefaultText));
                    }
                    else
                    {
                        answers.Add(new KeyValuePair<string, string>(check.value ?? "", check.Checked ? "true" : "false"));
                    }
                }
                else if (view is VC_Picker picker)
                {
                    // Index 0 is the blank entry.
                    if (picker.SelectedIndex > 0)
                        answers.Add(new KeyValuePair<string, string>(picker.GetKeyOnlyValue, picker.GetDisplayValue));
                }
                else if (view is VC_DatePicker datePicker)
                {
                    // An empty date picker gives no date.
                    if (datePicker.NullableDate.HasValue)
                        date = datePicker.Date.ToString("yyyy-MM-dd");
                }
                else if (view is VC_TimePicker timePicker)
                {
                    // A time picker always has a time; it is used only with a date or as the
                    // question's only answer view.
                    time = timePicker.Time.ToString(@"hh\:mm");
                }
                else if (view is Entry entry)
                {
                    texts.Add(entry.Text ?? "");
                }
                else if (view is Editor editor)
                {
                    texts.Add(editor.Text ?? "");
                }
            }

            // A date and a time make one answer, "yyyy-MM-dd hh:mm"; a date alone has no trailing
            // space because of the Trim.
            if (date != null || (time != null && AwnssersViews[raw.ViewCode].Count == 1))
                answers.Add(new KeyValuePair<string, string>("", (date + " " + time).Trim()));
            // Entries "120" and "80" give "120/80"; entries that are all empty give no answer, but
            // "120" and "" give "120/".
            string text = string.Join("/", texts);
            if (texts.Count > 0 && text.Replace("/", "").Trim().Length > 0)
                answers.Add(new KeyValuePair<string, string>("", text));
            return answers;
        }

        /// <summary>
        /// False when the question, its own section or any section it sits in is hidden.
        /// </summary>
        bool IsShown(FormData raw, int depth = 0)
        {
            // The question's own stored view is checked first.
            if (StoredViews.ContainsKey(raw.ViewCode) && !StoredViews[raw.ViewCode].IsVisible)
                return false;
            // Hidden when the section this question defines has been hidden.
            if (!string.IsNullOrEmpty(raw.DefinitionOID) && storedSections.ContainsKey(raw.DefinitionOID) && !storedSections[raw.DefinitionOID].IsVisible)
                return false;
            // Hidden when a section of a sectioned form that holds this code, or the question's
            // view there, is hidden.
            foreach (AssessmentSection section in AssessmentSections.Values)
            {
                if (section.AssessmentQuestions.ContainsKey(raw.ViewCode) &&
                    (!section.IsVisible || !section.AssessmentQuestions[raw.ViewCode].ToDisplay.IsVisible))
                    return false;
            }
            // The depth limit of RawData.Count ends the walk even if sections point at each other
            // in a cycle.
            if (!string.IsNullOrEmpty(raw.SectionOID) && depth < RawData.Count)
            {
                if (storedSections.ContainsKey(raw.SectionOID) && !storedSections[raw.SectionOID].IsVisible)
                    return false;
                // The question that defines the enclosing section; its visibility decides, and
                // that check goes on upward.
                FormData parent = RawData.FirstOrDefault(r => r != raw && r.DefinitionOID == raw.SectionOID);
                if (parent != null)
                    return IsShown(parent, depth + 1);
            }
            return true;
        }

        static bool IsMandatory(FormData raw)
        {
            // Only "true", in any case, makes a question mandatory.
            return raw.FirstLvlNodes.ContainsKey("mandatory") && string.Compare(raw.FirstLvlNodes["mandatory"], "true", true) == 0;
        }

        static string GetControlType(FormData raw)
        {
            // The control type node wins over "control"; with neither, the type is "" and
            // getFormXML skips the question.
            if (raw.FirstLvlNodes.ContainsKey(FormConstants.CONTROL_TYPE))
                return raw.FirstLvlNodes[FormConstants.CONTROL_TYPE];
            return raw.FirstLvlNodes.ContainsKey("control") ? raw.FirstLvlNodes["control"] : "";
        }

        /// <summary>
        /// The first question whose answer views include this view, found by a linear search.
        /// </summary>
        FormData FindRaw(View view)
        {
            foreach (FormData raw in RawData)
            {
                if (AwnssersViews.ContainsKey(raw.ViewCode) && AwnssersViews[raw.ViewCode].Contains(view))
                    return raw;
            }
            return null;
        }

        #endregion

        #region Events and actions

        /// <summary>
        /// A form button runs the template metadata of its name, as a page button runs its own.
        /// </summary>
        public void OnButtonClicked(object sender, EventArgs e)
        {
            // The button's name selects the metadata to run.
            RunFormLogic(((VC_Button)sender).name);
        }

        public void OnURIButtonClicked(object sender, EventArgs e)
        {
            var button = (VC_Button)sender;
            try
            {
                // A help URI that isn't a valid absolute URI throws here and is only logged.
                Device.OpenUri(new Uri(button.helpURI));
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class VC_FormFactory", "Method OnURIButtonClicked failed to open: " + button.helpURI, ex);
            }
        }

        /// <summary>
        /// Mandatory answers get a yellow background while empty and white once they have text.
        /// </summary>
        public void OnChange(object sender, TextChangedEventArgs e)
        {
            var view = sender as View;
            // Views that belong to no question, and questions that aren't mandatory, keep their
            // colour.
            FormData raw = FindRaw(view);
            if (raw != null && IsMandatory(raw))
            {
                view.BackgroundColor = string.IsNullOrEmpty(e.NewTextValue) ? LayoutFactory.getColor("#ffff99") : Color.White;
            }
        }

        public void OnChangeSearch(object sender, TextChangedEventArgs e)
        {
            var searchBar = (VC_SearchBar)sender;
            MetaData metaData = GetFormLogic(searchBar.name);
            // Runs only when the search bar's metadata has an onChange action, and passes "" for
            // null text.
            if (metaData != null && metaData.getActionList().ContainsKey("onChange"))
            {
                metaData.onChange(e.NewTextValue ?? "");
            }
        }

        /// <summary>
        /// Same highlight as OnChange for a mandatory option list with no option chosen.
        /// </summary>
        public void OnPickerClicked(object sender, EventArgs e)
        {
            var picker = sender as VC_Picker;
            if (picker == null)
                return;
            FormData raw = FindRaw(picker);
            if (raw != null && IsMandatory(raw))
            {
                // Index 0 is the blank entry and -1 is no selection, so both show as empty.
                picker.BackgroundColor = picker.SelectedIndex < 1 ? LayoutFactory.getColor("#ffff99") : Color.White;
            }
        }

        public void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection (null item) runs nothing.
            if (e.SelectedItem == null)
                return;
            RunFormLogic(((VC_ListView<LandeTec.nodes.ListViewData>)sender).Tag);
        }

        public void OnTapped(object sender, EventArgs e)
        {
            RunFormLogic(((VC_Image)sender).name);
        }

        /// <summary>
        /// onClick "form": "clear" shows the questions again without answers, "update" re-runs
        /// the dependencies and score, "show"/"hide" a question code.
        /// </summary>
        public void FormAction(string[] prams)
        {
            // show and hide take the next element as a question code, so ["hide","Q1","show","Q2"]
            // hides Q1 and shows Q2.
            for (int i = 0; i < prams.Length; i++)
            {
                // Action names are matched in any case.
                switch (prams[i].ToLower())
                {
                    case "clear":
                        // Kept answers are dropped before the rebuild from the last loaded XML, so
                        // the controls come back empty.
                        ExistingAnswers.Clear();
                        if (!string.IsNullOrEmpty(AssessmentForm))
                            LoadQuestionResponse(AssessmentForm);
                        break;
                    case "update":
                        UpdateDependency(this);
                        break;
                    case "show":
                        HideShowQuestion(prams[++i], true);
                        break;
                    case "hide":
                        HideShowQuestion(prams[++i], false);
                        break;
                    default:
                        Utilities.Log("No case for " + prams[i] + " in FormAction");
                        break;
                }
            }
        }

        MetaData GetFormLogic(string name)
        {
            // No name or no page means no logic.
            if (string.IsNullOrEmpty(name) || page == null)
                return null;
            if (!QuestionFormLogic.ContainsKey(name))
            {
                // Only a found metadata is cached, so a missing name is looked up again each time.
                MetaData metaData = DatabaseHelper.Instance.getFromTemplateMetadata(name, page);
                if (metaData == null)
                    return null;
                QuestionFormLogic.Add(name, metaData);
            }
            return QuestionFormLogic[name];
        }

        void RunFormLogic(string name)
        {
            MetaData metaData = GetFormLogic(name);
            if (metaData == null)
            {
                Utilities.Log("No form logic for: " + name + " Page: " + (page == null ? "" : page.Name));
                return;
            }
            // Registered once in the page's logic under the same name so page.action can run it; a
            // name the page already has keeps the page's own entry.
            if (!page.PageLogic.ContainsKey(name))
                page.PageLogic.Add(name, metaData);
            page.action(name);
        }

        #endregion

        #region XML helpers

        /// <summary>
        /// Returns the root itself and its descendants with that local name, in document order, and
        /// an empty list for a null root.
        /// </summary>
        static List<XmlNode> GetElements(XmlNode root, string localName)
        {
            var list = new List<XmlNode>();
            if (root == null)
                return list;
            foreach (XmlNode node in root.SelectNodes("descendant-or-self::*[local-name()='" + localName + "']"))
                list.Add(node);
            return list;
        }

        /// <summary>
        /// The text of the first direct child element with exactly this name. Null means there is
        /// no such child, which differs from "" for an empty one.
        /// </summary>
        static string ChildText(XmlNode node, string localName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == localName)
                    return child.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Text and comment nodes don't count; only element children make a node non-leaf.
        /// </summary>
        static bool HasElements(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Leaf child elements by name, with the first of a repeated name winning; children that
        /// have elements are skipped.
        /// </summary>
        static Dictionary<string, string> GetLeaves(XmlNode node)
        {
            var leaves = new Dictionary<string, string>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && !HasElements(child) && !leaves.ContainsKey(child.LocalName))
                    leaves.Add(child.LocalName, child.InnerText);
            }
            return leaves;
        }

        /// <summary>
        /// Walks the parents upward from view, so a view counts as inside itself.
        /// </summary>
        static bool IsInside(View view, View container)
        {
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e == container)
                    return true;
            }
            return false;
        }

        static string ToXml(string node, string value)
        {
            // The value is HTML-encoded, so &, < and > in answers can't break the XML; the element
            // name is written as given.
            return "<" + node + ">" + WebUtility.HtmlEncode(value ?? "") + "</" + node + ">";
        }

        #endregion
    }
}
