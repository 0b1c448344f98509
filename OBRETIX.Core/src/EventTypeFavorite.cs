/*
 * Holds one favorite event type for data binding: its id, name, image paths, country code and a
 * list of child tree items kept in title order. Constructors set the fixed fields. Only the three
 * selection-related setters raise PropertyChanged, so changes to IsExpanded, MarketType or
 * IsLocked are not announced to bound views.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace OBRETIX.Core.TO
{
    public class EventTypeFavorite : INotifyPropertyChanged
    {
        private string id;
        private string name;
        private string imageResource;
        private string countryCode;
        private string marketType;
        private bool isSelected;
        private bool isSelectedToRemove;

        private int level;
        private bool expanded;
        private int selectedPosition;
        private ObservableCollection<TreeItem> children;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every constructor starts with an empty child list, level 0 and collapsed.
        /// </summary>
        public EventTypeFavorite(string id, string name)
        {
            this.id = id;
            this.name = name;
            this.children = new ObservableCollection<TreeItem>();
            this.level = 0;
            this.expanded = false;
        }
        public EventTypeFavorite(string id, string name, string imageResource)
        {
            this.id = id;
            this.name = name;
            this.imageResource = imageResource;
            this.children = new ObservableCollection<TreeItem>();
            this.level = 0;
            this.expanded = false;
        }

        public EventTypeFavorite(string id, string name, string imageResource, string countryCode)
        {
            this.id = id;
            this.name = name;
            this.imageResource = imageResource;
            // Prefixes "1_" only to the exact value "International", giving "1_International".
            // Other codes are stored unchanged. A null countryCode throws here, because Equals is
            // called on it.
            this.countryCode = (countryCode.Equals("International") ? "1_" : "") + countryCode;
            this.children = new ObservableCollection<TreeItem>();
            this.level = 0;
            this.expanded = false;
        }

        public string Id
        {
            get { return id; }
        }

        public int IntId
        {
            // Removes every "tc-" from the id and parses the rest, so "tc-7" gives 7. The id must
            // be non-null and numeric once "tc-" is removed, or this getter throws.
            get { return Convert.ToInt32(this.id.Replace("tc-", "")); }
        }

        public string Name
        {
            get { return name; }
        }

        public string EventTypeIcon
        {
            // Builds the icon path from the numeric id, so id "tc-7" gives "Resources/s7.png".
            get { return string.Format("Resources/s{0}.png", this.IntId.ToString()); }
        }

        public string EventTypeIconUserControl
        {
            // Same file name as EventTypeIcon, with a "../" prefix for a path that starts one
            // folder up.
            get { return string.Format("../Resources/s{0}.png", this.IntId.ToString()); }
        }

        public string ImageResource
        {
            get { return imageResource; }
        }

        public string CountryCode
        {
            get { return countryCode; }
        }

        public string ImageRemoveCompetition
        {
            get { return "Resources/close.png"; }
        }

        public string MarketType
        {
            get
            {
                return marketType;
            }

            set
            {
                marketType = value;
            }
        }

        public ObservableCollection<TreeItem> Children
        {
            get { return children; }
        }

        public int Level
        {
            get { return level; }
        }

        public bool IsExpanded
        {
            get { return expanded; }
            // Setting this raises no change notification.
            set { expanded = value; }
        }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Inserts before the first child whose Title compares greater, so the list stays sorted if
        /// it already was. An equal title goes after the existing ones, and an empty list takes the
        /// item at index 0. Example: titles A, C plus B stops at c = 1, giving A, B, C.
        /// </summary>
        public void AddByTitle(TreeItem ti)
        {
            int c = 0;
            for (; c < children.Count; c++)
                if (children[c].Title.CompareTo(ti.Title) > 0)
                    break;
            children.Insert(c, ti);
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only on an actual change, so assigning the current value raises
                // nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsSelectedToRemove
        {
            get { return isSelectedToRemove; }
            set
            {
                if (isSelectedToRemove != value)
                {
                    isSelectedToRemove = value;
                    this.OnPropertyChanged("IsSelectedToRemove");
                }
            }
        }

        /// <summary>
        /// Follows the same change-only notification rule as the two selection flags above.
        /// </summary>
        public int SelectedPosition
        {
            get { return selectedPosition; }
            set
            {
                if (selectedPosition != value)
                {
                    selectedPosition = value;
                    this.OnPropertyChanged("SelectedPosition");
                }
            }
        }
    }
}
