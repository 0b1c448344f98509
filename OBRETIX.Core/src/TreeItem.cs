/*
 * Tree node for data binding: it keeps child nodes in an ObservableCollection and raises
 * PropertyChanged when IsExpanded changes. Two constructors build either an ordinary node carrying
 * an event type id or a node with a market flag and MarketInfo, and both trim the id. AddByTitle
 * keeps children in title order as long as every child is added through it. Expanding a node calls
 * Selected after listeners have been notified.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace OBRETIX.Core.TO
{
    public class TreeItem : INotifyPropertyChanged
    {
        private string id;
        private string title;
        private int level;
        private bool isMarket;
        private string eventTypeId;
        private string countryId;
        private bool isVenue;
        private ObservableCollection<TreeItem> children;
        private string eventName;
        private bool isExpanded;
        private Factory wtFactory;
        private MarketInfo info;
        private string type;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public TreeItem(Factory wtFactory, string id, string title, string type, string eventTypeId)
        {
            // Trim throws on a null id; the other arguments are stored unchanged.
            this.id = id.Trim();
            this.title = title;
            this.isMarket = false;
            this.children = new ObservableCollection<TreeItem>();
            this.wtFactory = wtFactory;
            this.type = type;
            this.eventTypeId = eventTypeId;
        }

        public TreeItem(Factory wtFactory, string id, string title, bool isMarket, string type, MarketInfo info)
        {
            // eventTypeId stays null when a node is built this way.
            this.id = id.Trim();
            this.title = title;
            this.isMarket = isMarket;
            this.children = new ObservableCollection<TreeItem>();
            this.wtFactory = wtFactory;
            this.info = info;
            this.type = type;
        }

        public string Id => id;

        public string Title => title;

        public int Level { get => level; set => level = value; }

        public string CountryFlag { get; set; }

        public bool IsMarketType => isMarket;

        public string EventTypeId => eventTypeId;

        public string CountryId => countryId;

        public bool IsVenue => isVenue;

        public ObservableCollection<TreeItem> Children => children;

        /// <summary>
        /// Level starts at 0, so a node reports true unless Level is set to 7.
        /// </summary>
        public bool Expanded => level != 7;

        public string EventName => eventName;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Assigning the current value raises no event and does not call Selected.
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    if (isExpanded)
                    {
                        Selected();
                    }
                }
            }
        }

        public MarketInfo Info => info;

        public string Type => type;

        public bool IsLocked { get; set; }

        /// <summary>
        /// Scans for the first child whose title sorts after ti's title and inserts ti there; equal
        /// titles land after existing ones, so ties keep arrival order. Example: adding B to
        /// children A, C stops at index 1, giving A, B, C.
        /// </summary>
        public void AddByTitle(TreeItem ti)
        {
            int c = 0;
            while (c < children.Count)
            {
                if (children[c].Title.CompareTo(ti.Title) > 0)
                {
                    break;
                }
                c++;
            }
            children.Insert(c, ti);
        }

        public void Selected()
        {
        }
    }
}
