using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;

namespace OBRETIX.WPFApp.Util
{
    /// <summary>
    /// Helpers shared by the windows.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The matched amounts the matched-range sliders step through: a slider's value is an index
        /// into this list (Maximum = Count - 1 = 37, the value HomeWindow gives "no limit"), and the last step
        /// stands for no upper limit.
        /// </summary>
        public static List<double> MatchedRangeValues { get; } = new List<double>()
        {
            0, 100, 200, 300, 400, 500, 750, 1000, 1500, 2000, 2500, 3000, 4000, 5000, 7500, 10000, 15000, 20000, 25000,
            30000, 40000, 50000, 75000, 100000, 150000, 200000, 250000, 300000, 400000, 500000, 750000, 1000000, 1500000,
            2000000, 3000000, 5000000, 7500000, 10000000
        };

        /// <summary>
        /// The choices of the alert editors' goals lists: a position is that many goals, as
        /// Condition.Holds reads it.
        /// </summary>
        public static List<string> AlertGoals { get; } = Enumerable.Range(0, 10).Select(l => l.ToString()).ToList();

        /// <summary>
        /// The choices of the alert editors' odd signal lists: position 0 holds at or below the odd,
        /// 1 at or above it.
        /// </summary>
        public static List<string> AlertSignals { get; } = new List<string>() { "<=", ">=" };

        /// <summary>
        /// The choices of the alert editors' favourite lists: the match odds runners by position
        /// (home, away, the draw), counted from 1.
        /// </summary>
        public static List<string> AlertFavourites { get; } = Enumerable.Range(1, 3).Select(l => l.ToString()).ToList();

        /// <summary>
        /// The choices of the alert editors' minutes lists: a position is that match minute, which
        /// the condition holds from.
        /// </summary>
        public static List<string> AlertMinutes { get; } = Enumerable.Range(0, 91).Select(l => l.ToString()).ToList();

        /// <summary>
        /// The choices of the alert editors' first-score and red-card lists: position 0 is the home
        /// side, 1 the away side.
        /// </summary>
        public static List<string> AlertSides { get; } = new List<string>() { "Home", "Away" };

        /// <summary>
        /// The choices of the alert editors' favourite's-result lists: the favourite wins, draws or
        /// loses.
        /// </summary>
        public static List<string> AlertResults { get; } = new List<string>() { "Win", "Draw", "Lose" };

        /// <summary>
        /// A player for a sound file name: a built-in sound such as "Sound11_Spacegunshort.wav" comes
        /// from the resources, any other name is played from that path. Null when neither exists.
        /// </summary>
        public static SoundPlayer GetSound(string name)
        {
            Stream stream = Properties.Resources.ResourceManager.GetStream(Path.GetFileNameWithoutExtension(name));
            if (stream != null)
            {
                return new SoundPlayer(stream);
            }
            return File.Exists(name) ? new SoundPlayer(name) : null;
        }
    }
}
