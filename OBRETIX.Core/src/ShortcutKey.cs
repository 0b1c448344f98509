/*
 * Describes one shortcut binding for data-bound views. The rule and description are fixed at
 * construction. Key, IsActive and IsError raise PropertyChanged whenever they are assigned. The
 * parameterless constructor leaves the rule, description and key unset.
 */
using System.ComponentModel;
namespace OBRETIX.Core.TO
{
    public class ShortcutKey : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when no handler is subscribed, because invoking a null delegate would
            // throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public ShortcutKey() { IsError = false; }
        public ShortcutKey(ShortcutRule rule, string description, string key, bool isActive = false)
        {
            this.rule = rule;
            this.description = description;
            this.key = key;
            this.isActive = isActive;
            IsError = false;
        }

        ShortcutRule rule;
        public ShortcutRule Rule
        {
            get { return rule; }
        }

        string description;
        public string Description
        {
            get { return description; }
        }

        string key;
        public string Key
        {
            get { return key; }
            // Notifies on every assignment, even when the new key equals the current one.
            set { key = value; OnPropertyChanged("Key"); }
        }

        bool isActive;
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; OnPropertyChanged("IsActive"); }
        }


        bool isError;
        public bool IsError
        {
            get { return isError; }
            set { isError = value; OnPropertyChanged("IsError"); }
        }
    }
}
