/*
 * Computes a total score for a set of stored views, either by summing every view flagged for
 * scoring or, when section-to-item mappings match stored views, by scoring each section from its
 * listed items. GetScore resets state, groups item views under their matched section view, then
 * CalculateScore reads those groupings; the three dictionaries are shared only between these calls
 * and rebuilt by Clear.
 */
using System.Collections.Generic;

namespace LandeTec.Application.FormFactory
{
    public class EventScoring
    {
        Dictionary<string, ViewWrapper> _storedViews;
        /// <summary>
        /// Per section definition OID, the stored views found for that section's listed items.
        /// </summary>
        Dictionary<string, List<ViewWrapper>> _shortedSectionsStoredViews;
        /// <summary>
        /// Per section definition OID, the first stored view whose definition matched it; its flags
        /// decide how the section is scored.
        /// </summary>
        Dictionary<string, ViewWrapper> _sectionViews;

        public EventScoring()
        {
            Clear();
        }
        /// <summary>
        /// Item OIDs that are not keys of storedViews are skipped, and a section OID that matches
        /// no view's definition is ignored entirely.
        /// </summary>
        public int GetScore(Dictionary<string, ViewWrapper> storedViews, Dictionary<string, List<string>> SectionsItemOids)
        {
            Clear();
            _storedViews = storedViews;
            if (SectionsItemOids.Count > 0)
            {
                foreach (var sectionOID in SectionsItemOids.Keys)
                {
                    foreach (var viewWrapper in storedViews.Values)
                    {
                        if (string.Compare(viewWrapper.DefinitionOID, sectionOID) == 0)
                        {
                            if (!_shortedSectionsStoredViews.ContainsKey(viewWrapper.DefinitionOID))
                            {
                                _shortedSectionsStoredViews.Add(viewWrapper.DefinitionOID, new List<ViewWrapper>());
                            }
                            if (!_sectionViews.ContainsKey(viewWrapper.DefinitionOID))
                            {
                                _sectionViews.Add(viewWrapper.DefinitionOID, viewWrapper);
                            }
                            foreach (var itemOID in SectionsItemOids[sectionOID])
                            {
                                if (_storedViews.ContainsKey(itemOID))
                                {
                                    _shortedSectionsStoredViews[viewWrapper.DefinitionOID].Add(_storedViews[itemOID]);
                                }
                            }
                            // Stops at the first matching view, so a section's items are added
                            // once even if several views share its definition.
                            break;
                        }
                    }
                }
            }
            return CalculateScore();
        }

        int CalculateScore()
        {
            var totalScore = 0;
            // No section matched, so every included view's score is summed; included scores 2 and
            // 4 give 6.
            if (_shortedSectionsStoredViews.Count == 0)
            {
                foreach (var view in _storedViews.Values)
                {
                    if (view.IncludeInScore)
                    {
                        totalScore += view.Score;
                    }
                }
            }
            else
            {
                foreach (var viewWrapper in _sectionViews.Values)
                {
                    int value = 0;
                    // A section whose view is not flagged for scoring contributes 0, whatever its
                    // items score.
                    if (viewWrapper.IncludeInScore && _shortedSectionsStoredViews.ContainsKey(viewWrapper.DefinitionOID))
                    {
                        foreach (var view in _shortedSectionsStoredViews[viewWrapper.DefinitionOID])
                        {
                            switch (viewWrapper.CalculatedBy)
                            {
                                case ScoreCalculatedBy.Sum:
                                    value += view.Score;
                                    break;
                                // The enum's default value keeps the highest item score: items
                                // scoring 3 and 5 give 5 here and 8 under Sum. Any other value
                                // leaves the section at 0.
                                case default(ScoreCalculatedBy):
                                    if (view.Score > value)
                                    {
                                        value = view.Score;
                                    }
                                    break;
                            }
                        }
                    }
                    totalScore += value;
                }
            }

            return totalScore;
        }

        /// <summary>
        /// Assigns new dictionaries rather than emptying the old ones, so a storedViews dictionary
        /// passed to an earlier GetScore call is not altered.
        /// </summary>
        public void Clear()
        {
            _storedViews = new Dictionary<string, ViewWrapper>();
            _shortedSectionsStoredViews = new Dictionary<string, List<ViewWrapper>>();
            _sectionViews = new Dictionary<string, ViewWrapper>();
        }
    }
}
