using System;

namespace OBRETIX.Core.TO.Soccer
{
    /// <summary>
    /// Competition text as shown on screen.
    /// </summary>
    public class CompetitionDetails
    {
        private string competition;

        public string Id { get; set; }
        public string CountryFlag { get; set; }
        public string Country { get; set; }
        public string Competition
        {
            // Newlines are stripped on read, not on write, so the stored value keeps them.
            get
            {
                return competition == null ? null : competition.Replace("\n","");
            }

            set
            {
                competition = value;
            }
        }

        /// <summary>
        /// One competition is one group of the live-scores window, whichever copy of the feed a
        /// score came from; the group header shows ToString.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CompetitionDetails other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }

        public override string ToString()
        {
            return Country + " - " + Competition;
        }
    }

}
