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
                return competition.Replace("\n","");
            }

            set
            {
                competition = value;
            }
        }
    }

}
