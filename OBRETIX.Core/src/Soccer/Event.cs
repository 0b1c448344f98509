/*
 * Maps soccer event messages from JSON. Event is the envelope, holding a type, a flush flag, a
 * match id and a string-keyed dictionary of EventData entries, with each field named by Newtonsoft
 * JsonProperty attributes. EventData adds display members computed from those fields. These are
 * driven by Team, which has no JsonProperty name of its own, and by Visible and ToolTipAux, which
 * raise PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Newtonsoft.Json;
using OBRETIX.Core.Enumerations;

namespace OBRETIX.Core.TO.Soccer
{
    public class Event
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "flush")]
        public bool Flush { get; set; }
        [JsonProperty(PropertyName = "match_id")]
        public string MatchId { get; set; }
        [JsonProperty(PropertyName = "data")]
        public Dictionary<string, EventData> Data { get; set; }
    }

    /// <summary>
    /// Only the Visible and ToolTipAux setters raise PropertyChanged, so a bound view is not told
    /// about later changes to any other property.
    /// </summary>
    public class EventData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // An event with no subscribers is null, and invoking it directly would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Construtor da classe
        /// </summary>
        public EventData()
        {
            // New entries start hidden. The field is assigned directly, so no notification is
            // raised during construction.
            this.visible = Visibility.Hidden;
        }


        private Visibility visible;
        public Visibility Visible
        {
            get { return visible; }
            set
            {
                // Assigning the current value again raises no notification.
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        [JsonProperty(PropertyName = "event_id")]
        public string EventId { get; set; }
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "person")]
        public string Person { get; set; }
        [JsonProperty(PropertyName = "person_id")]
        public string PersonId { get; set; }
        [JsonProperty(PropertyName = "team_id")]
        public string TeamId { get; set; }
        [JsonProperty(PropertyName = "minute")]
        public string Minute { get; set; }
        [JsonProperty(PropertyName = "minute_extra")]
        public string MinuteExtra { get; set; }
        /// <summary>
        /// LastUpdated is a non-nullable DateTime, so a JSON entry without last_updated leaves it
        /// at DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "last_updated")]
        public DateTime LastUpdated { get; set; }
        [JsonProperty(PropertyName = "shirtnumber")]
        public string ShirtNumber { get; set; }
        [JsonProperty(PropertyName = "person_position_x")]
        public string PersonPositionX { get; set; }
        [JsonProperty(PropertyName = "person_position_y")]
        public string PersonPositionY { get; set; }

        /// <summary>
        /// Team is compared case-sensitively with "A" and "B". Any other value, including null,
        /// makes every A and B property below return an empty string.
        /// </summary>
        public string Team { get; set; }

        public string MinutesA 
        { 
            get 
            {
                // With Minute "45" and MinuteExtra "2" this gives "45+2'". An empty or null
                // MinuteExtra gives "45'", and a null Minute gives just "'".
                if (Team == "A") { return Minute + (!string.IsNullOrEmpty(MinuteExtra) ? "+" + MinuteExtra : string.Empty) + "'"; }
                else { return string.Empty; }
            } 
        }
        /// <summary>
        /// Each A property returns its source value only when Team is "A", and each B property only
        /// when Team is "B", so at most one side's set is filled for an entry.
        /// </summary>
        public string CodeA { get { if (Team == "A") { return Code; } else { return string.Empty; } } }
        public string ShirtNumberA { get { if (Team == "A") { return ShirtNumber; } else { return string.Empty; } } }
        public string DescriptionA { get { if (Team == "A") { return Person; } else { return string.Empty; } } }
        public string MinutesB
        {
            get
            {
                if (Team == "B") { return Minute + (!string.IsNullOrEmpty(MinuteExtra) ? "+" + MinuteExtra : string.Empty) + "'"; }
                else { return string.Empty; }
            }
        }
        public string CodeB { get { if (Team == "B") { return Code; } else { return string.Empty; } } }
        public string ShirtNumberB { get { if (Team == "B") { return ShirtNumber; } else { return string.Empty; } } }
        public string DescriptionB { get { if (Team == "B") { return Person; } else { return string.Empty; } } }

        public string ToolTip 
        { 
            // Uses Minute alone, ignoring MinuteExtra, so Minute "90", MinuteExtra "3" and Person
            // "X" give "90' X".
            get { return string.Format("{0}' {1}", Minute, Person); }
        }
        /// <summary>
        /// An override text for the tooltip. Empty means no override is set.
        /// </summary>
        string toolTipAux = string.Empty;
        public string ToolTipAux 
        {
            // A null or empty override falls back to the computed ToolTip, so assigning an empty
            // string restores the default.
            get { if (string.IsNullOrEmpty(toolTipAux)) { return ToolTip; } else { return toolTipAux; } }
            // Notifies under the name "ToolTip" rather than "ToolTipAux", and does so even when
            // the value is unchanged.
            set { toolTipAux = value; OnPropertyChanged("ToolTip"); }
        }

        public int CodeInt
        {
            get
            {
                // Matching is exact and case-sensitive. A lowercase, unknown or null Code falls to
                // the default branch and yields NA.
                switch (Code)
                {
                    case "YC":
                        return (int)CodeEventSoccer.YellowCard;
                    case "G":
                        return (int)CodeEventSoccer.Goal;
                    case "OG":
                        return (int)CodeEventSoccer.OwnGoal;
                    case "PG":
                        return (int)CodeEventSoccer.Penalty;
                    case "AS":
                        return (int)CodeEventSoccer.Substitution;
                    case "Y2C":
                        return (int)CodeEventSoccer.SecondYellowCard;
                    case "RC":
                        return (int)CodeEventSoccer.RedCard;
                    case "SO":
                        return (int)CodeEventSoccer.Scored;
                    case "SI":
                        return (int)CodeEventSoccer.Missed;
                    default:
                        return (int)CodeEventSoccer.NA;
                }
            }
        }
    }
}
