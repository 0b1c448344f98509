/*
 * Holds a filter's or an alert's settings as plain properties that can be stored where Filter
 * cannot. The constructor copies its sixteen arguments across one for one and checks nothing, so
 * nulls and out-of-range indexes are kept exactly as given.
 */
using System;
using System.Collections.Generic;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The stored form of a Filter or an alert in the settings. IsActiveFilter is the filter's
    /// position among the open tabs, or -1 when it is not open.
    /// </summary>
    [Serializable]
    public class SaveFilter
    {
        /// <summary>
        /// The lists, the Conditions and the MatchedRange are kept by reference, so changing the
        /// caller's objects afterwards also changes this one. IsSimpleAlert has no parameter here,
        /// so it stays false unless it is set after construction.
        /// </summary>
        public SaveFilter(string name, EventType eventType, List<EventType> competitions, string marketType, int indexOdd1, int indexOdd2, int indexOdd3,
            OddsVisibility oddsVisibility, MatchedRange matchedRange, MarketVisibility marketVisibility, bool isLastItem, bool isFirstItem,
            int isActiveFilter, bool isAlert, List<Condition> conditions, bool orderVolume)
        {
            Name = name;
            EventType = eventType;
            Competitions = competitions;
            MarketType = marketType;
            IndexOdd1 = indexOdd1;
            IndexOdd2 = indexOdd2;
            IndexOdd3 = indexOdd3;
            OddsVisibility = oddsVisibility;
            MatchedRange = matchedRange;
            MarketVisibility = marketVisibility;
            IsLastItem = isLastItem;
            IsFirstItem = isFirstItem;
            IsActiveFilter = isActiveFilter;
            IsAlert = isAlert;
            Conditions = conditions;
            OrderVolume = orderVolume;
        }

        public string Name { get; set; }

        public EventType EventType { get; set; }

        public List<EventType> Competitions { get; set; }

        public string MarketType { get; set; }

        public int IndexOdd1 { get; set; }

        public int IndexOdd2 { get; set; }

        public int IndexOdd3 { get; set; }

        public OddsVisibility OddsVisibility { get; set; }

        /// <summary>
        /// The default filter in UserOptions passes (0, double.MaxValue), which puts no upper bound
        /// on the total matched.
        /// </summary>
        public MatchedRange MatchedRange { get; set; }

        public MarketVisibility MarketVisibility { get; set; }

        public bool IsLastItem { get; set; }

        public bool IsFirstItem { get; set; }

        public int IsActiveFilter { get; set; }

        public bool IsAlert { get; set; }

        /// <summary>
        /// An alert made in the simple (soccer) editor, as Filter.IsSimpleAlert.
        /// </summary>
        public bool IsSimpleAlert { get; set; }

        public List<Condition> Conditions { get; set; }

        public bool OrderVolume { get; set; }
    }
}
