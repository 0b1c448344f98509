/*
 * Holds one sound setting as plain properties that can be serialized where Sound cannot.
 */
using System;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The stored form of a Sound in the settings (Sound itself is not serializable).
    /// </summary>
    [Serializable]
    public class SaveSound
    {
        /// <summary>
        /// Copies its nine arguments unchanged and checks nothing, so a null File or FileCustom and
        /// any Seconds or Index value, negative included, are stored as given.
        /// </summary>
        public SaveSound(SoundRule rule, string description, int seconds, int index, string file, bool isActive, bool hasSeconds, bool isCustom, string fileCustom)
        {
            Rule = rule;
            Description = description;
            Seconds = seconds;
            Index = index;
            File = file;
            IsActive = isActive;
            HasSeconds = hasSeconds;
            IsCustom = isCustom;
            FileCustom = fileCustom;
        }

        public SoundRule Rule { get; set; }

        public string Description { get; set; }

        public int Seconds { get; set; }

        public int Index { get; set; }

        public string File { get; set; }

        public bool IsActive { get; set; }

        public bool HasSeconds { get; set; }

        public bool IsCustom { get; set; }

        public string FileCustom { get; set; }
    }
}
