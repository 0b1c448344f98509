/*
 * Maps a match information message from JSON. Info uses the same type, flush flag and match id
 * envelope as the other soccer messages, with InfoData under "data". InfoData holds one InfoItem
 * per entry: venue, referee, assistant referee, fourth official, attendance and each team's coach.
 * Because InfoItem is one shape for all of these, each entry gets only the JSON keys present in
 * its own object, and the remaining properties stay null.
 */
using System;
using Newtonsoft.Json;
using OBRETIX.FootballBooksAPI.TO;

namespace OBRETIX.Core.TO.Soccer
{
    public class Info
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "flush")]
        public bool Flush { get; set; }
        [JsonProperty(PropertyName = "match_id")]
        public string MatchId { get; set; }
        [JsonProperty(PropertyName = "data")]
        public InfoData Data { get; set; }
    }

    public class InfoData
    {
        [JsonProperty(PropertyName = "venue")]
        public InfoItem Venue { get; set; }
        [JsonProperty(PropertyName = "referee")]
        public InfoItem Referee { get; set; }
        [JsonProperty(PropertyName = "assistant_referee")]
        public InfoItem AssistantReferee { get; set; }
        [JsonProperty(PropertyName = "fourth_official")]
        public InfoItem FourthOfficial { get; set; }
        [JsonProperty(PropertyName = "attendance")]
        public InfoItem Attendance { get; set; }
        [JsonProperty(PropertyName = "coach_team_a")]
        public InfoItem CoachTeamA { get; set; }
        [JsonProperty(PropertyName = "coach_team_b")]
        public InfoItem CoachTeamB { get; set; }
    }

    public class InfoItem
    {
        [JsonProperty(PropertyName = "venue_id")]
        public string VenueId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "area_id")]
        public string AreaId { get; set; }
        [JsonProperty(PropertyName = "person_id")]
        public string PersonId { get; set; }
        [JsonProperty(PropertyName = "ow_person_id")]
        public string OwPersonId { get; set; }
        [JsonProperty(PropertyName = "ow_referee_id")]
        public string OwRefereeId { get; set; }
        /// <summary>
        /// Filled from the item's "value" key. The InfoData "attendance" key is what selects this
        /// item.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Attendance { get; set; }
        [JsonProperty(PropertyName = "person")]
        public string Person { get; set; }

        /// <summary>
        /// Name "X" with City "Y" gives "X - Y", and an empty City gives "X". A null Name with City
        /// "Y" gives " - Y".
        /// </summary>
        public string Description
        { get { return Name + (!String.IsNullOrEmpty(City) ? " - " + City : String.Empty); } }
    }
}
