/*
 * Holds an event type's identity and display data, built through one of four constructors that
 * each trim the id and set a different subset of fields, leaving the rest null. Read-only
 * properties derive image paths either from the numeric part of the id or from the stored image
 * resource, adding "../" or "../../" for callers one or two folders deeper. MarketType,
 * EventTypeId, EventId, IsFavorite and IsSelected are the only settable members, and none of them
 * raises change notifications.
 */
using System;

namespace OBRETIX.Core.TO
{
    [Serializable]
    public class EventType {
        private String id;
        private String name;
        private String imageResource;
        private String countryCode;
        private String marketType;
        private String eventTypeId;
        private String comp;
        private String apiId;

        /// <summary>
        /// Every constructor calls Trim on id, so a null id throws NullReferenceException; name is
        /// kept untrimmed.
        /// </summary>
        public EventType(String id, String name) {
            this.id = id.Trim();
            this.name = name;     
        }

        public EventType(String id, String name, String apiId)
        {
            this.id = id.Trim();
            this.name = name;
            this.apiId = apiId;
        }

        public EventType(String id, String name, String imageResource, String countryCode)
        {
            this.id = id.Trim();
            this.name = name;
            this.imageResource = imageResource;
            // Only the exact, case-sensitive value "International" gets the "1_" prefix, giving
            // "1_International"; any other code is stored unchanged, and a null countryCode throws
            // on Equals.
            this.countryCode = (countryCode.Equals("International") ? "1_" : "") + countryCode;
        }

        /// <summary>
        /// comp feeds NameAlert, and this is the only constructor that sets it.
        /// </summary>
        public EventType(String id, String name, String comp, String imageResource, Boolean isAlert)
        {
            this.id = id.Trim();
            this.name = name;
            this.imageResource = imageResource;
            this.comp = comp;
        }

        public String Id
        {
            get { return this.id; }            
        }

        public String ApiId
        {
            get { return this.apiId; }
        }

        public int IntId {
            // Strips every "tc-" occurrence and parses the rest, e.g. "tc-7" gives 7; an id that
            // is not numeric after stripping makes Convert.ToInt32 throw FormatException.
            get { return Convert.ToInt32(this.id.Replace("tc-", "")); }
        }

        public String Name {
            get { return this.name; }             
        }

        public String EventTypeIcon
        {
            // The conditional evaluates IntId only when name is not "Search", so a Search entry
            // gets "Resources/s-3.png" even if its id is not numeric; any other name with id
            // "tc-7" gives "Resources/s7.png".
            get { return String.Format("Resources/s{0}.png", this.name.Equals("Search") ? "-3": this.IntId.ToString()); }
        }         

        public String EventTypeIconWhite
        {
            get { return String.Format("Resources/ws{0}.png", this.name.Equals("Search") ? "-3" : this.IntId.ToString()); }
        }

        public String EventTypeIconUserControl
        {
            // Unlike EventTypeIcon, this and the alerts variant have no "Search" case and always
            // parse the id.
            get { return String.Format("../Resources/s{0}.png",this.IntId.ToString()); }
        }

        public String EventTypeIconUserControlAlerts
        {
            get { return String.Format("../../Resources/s{0}.png", this.IntId.ToString()); }
        }

        public String ImageResource
        {
            get { return this.imageResource; }
        }

        public String ImageResourceUserControl
        {
            // Prefixes the stored path as is; when imageResource is null, String.Format yields
            // just "../".
            get { return String.Format("../{0}", this.imageResource); }
        }

        public String ImageResourceAlerts
        {
            get { return String.Format("../../{0}", this.imageResource); }
        }

        public String CountryCode
        {
            get { return this.countryCode; }
        }

        public String ImageRemoveCompetition {
            get { return "Resources/close.png"; }
        }

        public string MarketType
        {
            get {
                return this.marketType;
            }
            set {
                this.marketType = value;
            }
        }

        public string EventTypeId
        {
            get
            {
                return this.eventTypeId;
            }
            set
            {
                this.eventTypeId = value;
            }
        }

        public String NameAlert {
            // Formats as "name - comp"; on instances built without comp the null renders as empty,
            // e.g. "X - ".
            get { return String.Format("{0} - {1}", this.name, this.comp); }
        }

        public String EventId
        {
            get;
            set;
        }

        private Boolean isFavorite;
        public Boolean IsFavorite
        {
            get
            {
                return this.isFavorite;
            }
            set
            {
                if (this.isFavorite != value)
                {
                    this.isFavorite = value;                   
                }
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;                   
                }
            }
        }
    }
}
