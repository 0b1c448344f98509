using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using OBRETIX.Core.Enumerations;
using OBRETIX.Core.TO.Soccer;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// One event of the live-score feed: its names, start, the current result and, for the
    /// live-scores window, the competition and time texts it groups by, with the match's incidents
    /// that the Factory reads from the feed's events. Setting a value that changed raises
    /// PropertyChanged, so markets and events showing it refresh.
    /// </summary>
    public class Score : INotifyPropertyChanged
    {
        private string result;
        private string timeDetails;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonProperty(PropertyName = "eventId")]
        public string EventId { get; set; }

        [JsonProperty(PropertyName = "marketId")]
        public string MarketId { get; set; }

        [JsonProperty(PropertyName = "eventTypeId")]
        public string EventTypeId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty(PropertyName = "competition")]
        public CompetitionDetails CompetitionDetails { get; set; }

        [JsonProperty(PropertyName = "result")]
        public string Result
        {
            get { return result; }
            set
            {
                if (result != value)
                {
                    result = value;
                    OnPropertyChanged("Result");
                }
            }
        }

        [JsonProperty(PropertyName = "time")]
        public string TimeDetails
        {
            get { return timeDetails; }
            set
            {
                if (timeDetails != value)
                {
                    timeDetails = value;
                    OnPropertyChanged("TimeDetails");
                }
            }
        }

        /// <summary>
        /// The match's incidents in time order: each one's kind and whether the home side had it.
        /// </summary>
        public List<(CodeEventSoccer Code, bool IsHome)> Incidents { get; set; }
    }
}
