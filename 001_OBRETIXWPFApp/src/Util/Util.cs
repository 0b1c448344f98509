using System.Collections.Generic;
using System.IO;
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
        /// into this list (Maximum = Count - 1), and the last step stands for no upper limit.
        /// </summary>
        public static List<double> MatchedRangeValues { get; } = new List<double>() { 0, 100, 500, 1000, 5000, 10000, 50000, 100000, 500000, 1000000 };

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
