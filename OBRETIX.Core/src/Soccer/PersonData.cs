/*
 * Holds a person's id and name from JSON, plus a Visibility value that notifies bindings when it
 * changes.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows;

namespace OBRETIX.Core.TO.Soccer
{
    public class PersonData
        : INotifyPropertyChanged
    {

        private Visibility visible;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PersonData()
        {
            // Starts Hidden, which in WPF still reserves layout space, unlike Collapsed; setting
            // the same value again raises nothing.
            visible = Visibility.Hidden;
        }

        [JsonProperty(PropertyName = "person_id")]
        public int Id { get; set; }

        public Visibility Visible
        {
            get 
            {
                return visible;
            }
            set 
            { 
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged(nameof(Visible));
                }
            }
        }

        [JsonProperty(PropertyName = "person_name")]
        public string Name { get; set; }
    }
}
