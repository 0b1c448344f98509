/*
 * Holds one statistic type with an integer value per team and derives display values from them.
 * TeamASize and TeamBSize turn the pair into each side's rounded percentage share in star form.
 * TeamAColor and TeamBColor give the strictly larger side one color and the other side the other.
 * TypeName turns the feed's type key into title case, and TypeInt maps known keys to a fixed
 * number. Setting a team value notifies that team's own size and color.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;

namespace OBRETIX.Core.TO.Soccer
{
    public class Statistic
        : INotifyPropertyChanged
    {
        private int teamA;
        private int teamB;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "value_team_A")]
        public int TeamA
        {
            get
            {
                return teamA;
            }
            set
            {
                if (teamA != value)
                {
                    teamA = value;
                    OnPropertyChanged(nameof(TeamA));
                    OnPropertyChanged(nameof(TeamASize));
                    OnPropertyChanged(nameof(TeamAColor));
                }
            }
        }

        [JsonProperty(PropertyName = "value_team_B")]
        public int TeamB
        {
            get
            {
                return teamB;
            }

            set
            {
                if (teamB != value)
                {
                    teamB = value;
                    OnPropertyChanged(nameof(TeamB));
                    OnPropertyChanged(nameof(TeamBSize));
                    OnPropertyChanged(nameof(TeamBColor));
                }
            }
        }

        public string TeamASize
        {
            get
            {
                // When both values are zero the result is a plain "0" without a star, which also
                // avoids dividing by zero.
                if (TeamA != 0 || TeamB != 0)
                {
                    // Share of the total, rounded by F0: values 3 and 1 give "75*" for A and "25*"
                    // for B, and 2 and 1 give "67*" and "33*".
                    double size = ((double)TeamA / (TeamA + TeamB)) * 100;
                    return size.ToString("F0") + "*";
                }

                return "0";
            }
        }

        public string TeamBSize
        {
            get
            {
                if (TeamA != 0 || TeamB != 0)
                {
                    double size = ((double)TeamB / (TeamA + TeamB)) * 100;
                    return size.ToString("F0") + "*";
                }

                return "0";
            }
        }

        public string TeamAColor
        {
            get
            {
                // A tie, including 0 and 0, gives both sides the first color; only the strictly
                // larger side gets the second.
                if (teamA <= teamB)
                {
                    return "#808284";
                }

                return "#14499E";
            }
        }

        public string TeamBColor
        {
            get
            {
                if (teamA >= teamB)
                {
                    return "#808284";
                }

                return "#14499E";
            }
        }

        public string TypeName
        {
            get
            {
                // Underscores become spaces before title casing with the current thread culture,
                // so "shots_on_target" reads "Shots On Target".
                return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(Type.Replace("_", " "));
            }
        }

        public int TypeInt
        {
            get
            {

                // The key is lowered first, so case does not matter; both "yellow cards" and
                // "yellow_cards" map to 15, and any unknown key gives -1.
                switch (Type.ToLower())
                {
                    case "goals":
                        return 0;
                    case "possession":
                        return 1;
                    case "attacks":
                        return 2;
                    case "dangerous_attacks":
                        return 3;
                    case "shots_on_target":
                        return 4;
                    case "shots_off_target":
                        return 5;
                    case "shots_blocked":
                        return 6;
                    case "shots_woodwork":
                        return 7;
                    case "corners":
                        return 8;
                    case "offsides":
                        return 9;
                    case "fouls":
                        return 10;
                    case "free_kicks":
                        return 11;
                    case "throw_ins":
                        return 12;
                    case "goal_kicks":
                        return 13;
                    case "penalties":
                        return 14;
                    case "yellow cards":
                    case "yellow_cards":
                        return 15;
                    case "red_cards":
                        return 16;
                    case "substitutions":
                        return 17;
                    default:
                        return -1;

                }
            }
        }
    }
}
