using System;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The stored form of a ShortcutKey in the settings (ShortcutKey itself is not serializable).
    /// </summary>
    [Serializable]
    public class SaveShotcutKey
    {
        public SaveShotcutKey(ShortcutRule rule, string description, string key, bool isActive)
        {
            Rule = rule;
            Description = description;
            Key = key;
            IsActive = isActive;
        }

        public ShortcutRule Rule { get; set; }

        public string Description { get; set; }

        public string Key { get; set; }

        public bool IsActive { get; set; }
    }
}
