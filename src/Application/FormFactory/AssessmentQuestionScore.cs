/*
 * Computes a question's score from its answer items in the mode chosen by a letter: c for Count, m
 * for Highest, s for Sum, anything else for Skip. An item counts as selected when its checkbox is
 * checked, or when its picker's key equals the item code. These views are read each time a method
 * runs. GetCount tallies selected items per code.
 */
using System;
using System.Collections.Generic;
using LandeTec.Ui.Controls;


namespace LandeTec.Application.FormFactory
{
    public class AssessmentQuestionScore
    {
        /// <summary>
        /// Stores the list itself, so later changes to the item views are reflected in results.
        /// </summary>
        public AssessmentQuestionScore(string scoreCalculatedBy, List<AssessmentItem> items)
        {
            CalculatedBy = SetCalculatedBy(scoreCalculatedBy);
            _items = items;
        }
        

        /// <summary>
        /// Returns 0 for Skip, for a null item list, and for Count, which falls to the default
        /// branch.
        /// </summary>
        public int GetScore()
        {
            int score = 0;
            if (CalculatedBy == ScoreCalculatedBy.Skip || _items == null)
            {
                return score;
            }

            switch (CalculatedBy)
            {
                case ScoreCalculatedBy.Highest:
                    score = GetHighest();
                    break;
                case ScoreCalculatedBy.Sum:
                    score = GetSum();
                    break;
                default:
                    break;

            }
            return score;
        }

        private int GetSum()
        {
            int score = 0;
            foreach (AssessmentItem item in _items)
            {
                if (IsSelceted(item))
                {
                    score += item.Score;
                }
            }
            return score;
        }

        /// <summary>
        /// Starts at 0, so nothing selected, or only negative scores, gives 0. For example,
        /// selected scores 2 and 5 give 5 here, while GetSum gives 7.
        /// </summary>
        private int GetHighest()
        {
            int score = 0;
            foreach (AssessmentItem item in _items)
            {
                if (IsSelceted(item) && item.Score > score)
                {
                    score = item.Score;
                }
            }
            return score;
        }
        /// <summary>
        /// Every item gets an entry, unselected ones included, with count 0. A numeric code is
        /// replaced by the character with that code point, so "65" is keyed as "A". Codes that map
        /// to the same key add up, and numbers outside 0–65535 make Convert.ToChar throw.
        /// </summary>
        public Dictionary<string, int> GetCount()
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            if (_items == null)
            {
                return counts;
            }
            foreach (AssessmentItem item in _items)
            {
                int codeNumber = 0;

                string keyk = item.Code;

                if (int.TryParse(item.Code, out codeNumber))
                {
                    keyk = Convert.ToChar(codeNumber).ToString();
                }

                if (!counts.ContainsKey(keyk))
                {
                    counts.Add(keyk, 0);
                }
                // for each of the tem check if checked
                if (IsSelceted(item))
                {
                    counts[keyk] += 1;
                }

            }
            return counts;
        }

        /// <summary>
        /// Other view types count as not selected; the exact type check also excludes subclasses.
        /// </summary>
        private bool IsSelceted(AssessmentItem item)
        {
            bool isChecked = false;

            if (item.view.GetType() == typeof(VC_CheckBox))
            {
                isChecked = ((VC_CheckBox)item.view).Checked;
            }
            else if (item.view.GetType() == typeof(VC_Picker))
            {
                isChecked = (string.Compare(((VC_Picker)item.view).GetKeyOnlyValue, item.Code) == 0);
            }
            return isChecked;
        }

        List<AssessmentItem> _items;
        public ScoreCalculatedBy CalculatedBy { get; protected set; } = ScoreCalculatedBy.Skip;
       
        /// <summary>
        /// Trims and lower-cases before matching, so " M " gives Highest; a null string throws.
        /// </summary>
        public static ScoreCalculatedBy SetCalculatedBy(string scoreBy)
        {
            switch (scoreBy.ToLower().Trim())
            {
                case "c":
                    return ScoreCalculatedBy.Count;
                case "m":
                    return  ScoreCalculatedBy.Highest;
                case "s":
                    return ScoreCalculatedBy.Sum;
                default:
                    return ScoreCalculatedBy.Skip;
            }
        }

    }
}
