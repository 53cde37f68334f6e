/*
 * Builds the assessment screen as a two-column grid. The left column is a scrollable list with one
 * clickable entry per section. The right column is a scrollable stack of each section's own
 * layout, filled with that section's question views and then its hotspot views. The right scroll
 * view is stored in ScrollView and passed to the current page when one exists.
 * AddScrollViewToTextFields separately walks the same section dictionary down through hotspots and
 * their sub-hotspots, handing the questions it reaches to AddFocus.
 */
namespace LandeTec.Application.FormFactory
{
    using LandeTec;
    using System.Collections.Generic;
    using GarneLorMods;
    using LandeTec.Ui.Dynamic;
    using LandeTec.Ui.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public class QuestionFactory
    {
        /// <summary>
        /// Left column content, holding one clickable entry per section; getPage creates it again
        /// on each call, so entries from an earlier call are not carried over.
        /// </summary>
        StackLayout leftpanel;
        StackLayout rightpanel;

        /// <summary>
        /// Set by getPage to the right-hand scroll view, the one that holds the section layouts
        /// rather than the section list.
        /// </summary>
        public VC_ScrollView ScrollView { get; protected set; }

        public Dictionary<string, View> ViewList = new Dictionary<string, View>();

        public QuestionFactory()
        { }

        /// <summary>
        /// Both columns are filled in the dictionary's enumeration order, so the n-th left entry
        /// belongs to the n-th right-hand layout. Within a section, question views are appended
        /// before hotspot views.
        /// </summary>
        public Grid getPage(Dictionary<string, AssessmentSection> AssessmentSections)
        {
            ViewList = new Dictionary<string, View>();
            leftpanel = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

            rightpanel = new StackLayout();

            RowDefinition rRow = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            };

            // Star widths of 0.35 and 1 split the space in proportion, so the left column gets
            // 0.35/1.35, about 26%, and the right about 74%.
            ColumnDefinition rColumn = new ColumnDefinition()
            {
                Width = new GridLength(0.35, GridUnitType.Star)
            };

            ColumnDefinition rColumn2 = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            };

            // Create Grid
            Grid myGrid = new Grid();
            myGrid.RowDefinitions.Add(rRow);
            myGrid.ColumnDefinitions.Add(rColumn);
            myGrid.ColumnDefinitions.Add(rColumn2);

            VC_ScrollView LeftScroll = new VC_ScrollView() { Content = leftpanel };

            LeftScroll.SetValue(Grid.ColumnProperty, 0);
            LeftScroll.SetValue(Grid.RowProperty, 0);
            myGrid.Children.Add(LeftScroll);

            VC_ScrollView myScroll = new VC_ScrollView { Content = rightpanel };

            myScroll.SetValue(Grid.ColumnProperty, 1);
            myScroll.SetValue(Grid.RowProperty, 0);
            myGrid.Children.Add(myScroll);

            this.ScrollView = myScroll;
            // A current page is optional; without one, the right scroll view is reachable only
            // through the ScrollView property.
            var page = GarnelorXamarinApplication.Instance.getCurrentPage();
            if (page != null) { page.ScrollView = ScrollView; }


            rightpanel.SetValue(Grid.ColumnProperty, 1);
            rightpanel.SetValue(Grid.RowProperty, 0);

            foreach (string section in AssessmentSections.Keys)
            {
                leftpanel.Children.Add((View)AssessmentSections[section].OnClickview);
                foreach (string question in AssessmentSections[section].AssessmentQuestions.Keys)
                {
                    AssessmentQuestion cQuestion = AssessmentSections[section].AssessmentQuestions[question];
                    AssessmentSections[section].Section.Children.Add((View)cQuestion.ToDisplay);
                }
                foreach (string hostspot in AssessmentSections[section].AssessmentHotStop.Keys)
                {
                    AssessmentHotSpot cHotSpot = AssessmentSections[section].AssessmentHotStop[hostspot];
                    AssessmentSections[section].Section.Children.Add((View)cHotSpot.Todisplay);
                }
                // Visibility is copied from the section model when the page is built, so a hidden
                // section still has all its views created and can be shown later by toggling
                // Section.IsVisible.
                AssessmentSections[section].Section.IsVisible = AssessmentSections[section].IsVisible;
                rightpanel.Children.Add((View)AssessmentSections[section].Section);
            }

            return myGrid;
        }

        /// <summary>
        /// Goes three levels deep: questions directly on each section, questions on each hotspot,
        /// and questions on that hotspot's sub-hotspots. The Count check only skips the sub-hotspot
        /// walk when a hotspot has none.
        /// </summary>
        internal void AddScrollViewToTextFields(Dictionary<string, AssessmentSection> sections)
        {
            foreach (string section in sections.Keys)
            {
                foreach (string question in sections[section].AssessmentQuestions.Keys)
                {
                    AssessmentQuestion cQuestion = sections[section].AssessmentQuestions[question];
                    AddFocus(cQuestion);
                }
                foreach (string hostspts in sections[section].AssessmentHotStop.Keys)
                {
                    AssessmentHotSpot cHotspot = sections[section].AssessmentHotStop[hostspts];
                    foreach (string question in cHotspot.AssessmentQuestions.Keys)
                    {
                        AssessmentQuestion cQuestion = cHotspot.AssessmentQuestions[question];
                        AddFocus(cQuestion);
                        if (cHotspot.SubAssessmentHotSpot.Count > 0)
                        {
                            foreach (string subhostsport in cHotspot.SubAssessmentHotSpot.Keys)
                            {
                                foreach (string question1 in cHotspot.SubAssessmentHotSpot[subhostsport].AssessmentQuestions.Keys)
                                {
                                    AssessmentQuestion cQuestion1 = cHotspot.SubAssessmentHotSpot[subhostsport].AssessmentQuestions[question1];
                                    AddFocus(cQuestion1);
                                }
                            }
                        }
                    }
                }
            }
        }

        void AddFocus(AssessmentQuestion question)
        {
        }
    }
}
