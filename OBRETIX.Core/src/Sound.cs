/*
 * Describes one configurable sound for data-bound views: a fixed rule and description, a timing in
 * seconds, an active flag, and a choice between a built-in resource file and a custom file.
 * FileText shows either the custom file or the built-in one, depending on IsCustom. For that
 * reason the setters of File, FileCustom and IsCustom all raise a FileText change, so bound views
 * refresh. Path turns the built-in file into a pack URI under the application's Resources folder.
 */
using System.ComponentModel;
namespace OBRETIX.Core.TO
{
    public class Sound : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public Sound() { }
        public Sound(SoundRule rule, string description, int seconds, int index, string file, bool isActive, bool hasSeconds = false, bool isCustom = false, string fileCustom = "")
        {
            this.rule = rule;
            this.description = description;
            this.seconds = seconds;
            this.index = index;
            this.file = file;
            this.isActive = isActive;
            this.hasSeconds = hasSeconds;
            this.isCustom = isCustom;
            this.fileCustom = fileCustom;
        }
        SoundRule rule;
        public SoundRule Rule
        {
            get { return rule; }
        }
        string description;
        public string Description
        {
            get { return description; }
        }
        int seconds;
        public int Seconds
        {
            get { return seconds; }
            set { seconds = value; OnPropertyChanged("Seconds"); }
        }
        int index;
        /// <summary>
        /// Unlike Seconds, setting Index raises no PropertyChanged, so bound views won't refresh on
        /// their own; HasSeconds behaves the same way.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }
        string file;
        public string File
        {
            get
            {
                // Returns only the part after the last slash, so a stored "sounds/bell.wav"
                // displays as "bell.wav" while Path still uses the full value.
                if (!file.Contains("/"))
                    return file;
                else
                    return file.Split('/')[file.Split('/').Length - 1];
            }
            set
            {
                // Raises notifications only on a real change, and also raises FileText because
                // FileText reads this value when IsCustom is false.
                if (file != value)
                {
                    file = value;
                    OnPropertyChanged("File");
                    OnPropertyChanged("FileText");
                }
            }
        }
        string fileCustom;
        public string FileCustom
        {
            get
            {
                return fileCustom;
            }
            set
            {
                if (fileCustom != value)
                {
                    fileCustom = value;
                    // Only FileText is notified here, not FileCustom itself.
                    OnPropertyChanged("FileText");
                }
            }
        }
        public string Path
        {
            get { return $"pack://application:,,,/Resources/{file}"; }
        }
        public string PathCustom
        {
            get { return file; }
        }
        bool isActive;
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; OnPropertyChanged("IsActive"); }
        }

        bool hasSeconds;
        public bool HasSeconds
        {
            get { return hasSeconds; }
            set { hasSeconds = value; }
        }
        bool isCustom;
        public bool IsCustom
        {
            get { return isCustom; }
            set
            {
                if (isCustom != value)
                {
                    isCustom = value;
                    OnPropertyChanged("IsCustom");
                    OnPropertyChanged("FileText");
                }

            }
        }
        public string FileText
        {
            get
            {
                // With IsCustom true, the custom value is shown as stored; otherwise the
                // slash-trimmed File name is shown.
                if (isCustom)
                    return fileCustom;
                else
                    return File;
            }
        }

    }
}
