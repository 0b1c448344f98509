/*
 * Describes one node of a market tree, from top-level nodes down to single markets, with a level,
 * a type string and a list of child nodes. The two constructors differ only in taking the start
 * date as text or as a DateTime. Both derive a numeric sort order from the id. Title builds the
 * display label from the type, level, event type and children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace OBRETIX.Core.TO
{
    public class MarketItem : INotifyPropertyChanged
    {
        private string id;
        private string eventTypeId;
        private string title;
        private string type;
        private DateTime startDate;
        private string exchangeId;
        private string marketType;
        private int level;
        private List<MarketItem> children;
        private bool expanded;
        private int order;
        private string countryFlag;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public MarketItem(string id, string eventTypeId, string title, string type, string startDate, string exchangeId,
            string marketType, int level, string countryFlag)
        {
            this.id = id;
            this.eventTypeId = eventTypeId;
            this.title = title;
            this.type = type;
            // Text is parsed with the current culture, then converted to local time; ToLocalTime
            // treats a string without a zone as UTC. Null or empty gives DateTime.MaxValue.
            this.startDate = !string.IsNullOrEmpty(startDate) ? DateTime.Parse(startDate).ToLocalTime() : DateTime.MaxValue;
            this.exchangeId = exchangeId;
            this.marketType = marketType;
            this.level = level;
            this.children = new List<MarketItem>();
            this.expanded = false;
            this.countryFlag = countryFlag;

            // Only a numeric id sets order, e.g. "1234" gives 1234. Otherwise TryParse writes 0 to
            // the local, the field is not assigned and keeps its default 0.
            int order = Int32.MaxValue;
            if( Int32.TryParse(id, out order))
            {
                this.order = order;
            }
        }

        public MarketItem(string id, string eventTypeId, string title, string type, DateTime startDate, string exchangeId,
            string marketType, int level, string countryFlag)
        {
            this.id = id;
            this.eventTypeId = eventTypeId;
            this.title = title;
            this.type = type;
            this.startDate = startDate;
            this.exchangeId = exchangeId;
            this.marketType = marketType;
            this.level = level;
            this.children = new List<MarketItem>();
            this.expanded = false;
            this.countryFlag = countryFlag;

            int order = Int32.MaxValue;
            if (Int32.TryParse(id, out order))
            {
                this.order = order;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for a non-numeric id and returns 0 for null.
        /// </summary>
        public int IdInt
        {
            get
            {
                return Convert.ToInt32(id);
            }
        }

        public string EventTypeId
        {
            get
            {
                return eventTypeId;
            }
        }

        public string Name
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// MARKET nodes under event types "7" or "4339" get their short start time first; other
        /// MARKET nodes fall through. Level 0 reads upper-cased. Otherwise, if an EVENT node has a
        /// MARKET child and none of its children have children, the first MARKET child's start date
        /// in "g" format comes before the title.
        /// </summary>
        public string Title
        {
            get
            {
                if (type.Equals("MARKET"))
                    if (eventTypeId.Equals("7") || eventTypeId.Equals("4339"))
                        return startDate.ToShortTimeString() + " " + title;
                    
                if( level != 0)
                {
                    return (type.Equals("EVENT") && (this.children.Count(l => l.children.Count > 0) == 0) && (this.children.Count(l => l.type.Equals("MARKET")) > 0)
                    ? this.children.FirstOrDefault(l => l.type.Equals("MARKET")).startDate.ToString("g") + " "
                    : string.Empty)
                    + title;
                }
                else
                {
                    return title.ToUpper();
                }
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
        }

        public bool IsMarketType
        {
            get { return type == "MARKET"; }
        }

        public DateTime StartDate
        {
            get
            {
                return startDate;
            }
        }

        public string ExchangeId
        {
            get
            {
                return exchangeId;
            }
        }

        public string MarketType
        {
            get
            {
                return marketType;
            }
        }

        public int Level
        {
            get
            {
                return level;
            }
        }

        /// <summary>
        /// Replaceable list that Title reads; neither replacing nor editing it raises a
        /// notification.
        /// </summary>
        public List<MarketItem> Children
        {
            get
            {
                return children;
            }
            set
            {
                children = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return expanded;
            }
            set
            {
                expanded = value;
            }
        }

        public int Order
        {
            get { return order; }
        }

        public string CountryFlag
        {
            get
            {
                return countryFlag;
            }
            set
            {
                countryFlag = value;
            }
        }

        /// <summary>
        /// Built from this item's own id, not eventTypeId, e.g. "Resources/s7.png" for id "7".
        /// </summary>
        public string EventTypeIcon
        {
            get
            {
                return string.Format("Resources/s{0}.png", this.id);
            }
        }

        public string EventTypeIconUserControl
        {
            get
            {
                return string.Format("../Resources/s{0}.png", this.id);
            }
        }
    }
}
