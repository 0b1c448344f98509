/*
 * Holds one player row: its type, shirt number and name, plus an observable collection of that
 * player's EventData entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows;

namespace OBRETIX.Core.TO.Soccer
{
    public class LineUp
    {
        private static object _lockEvents = new object();

        public string Type { get; set; }
        public string ShirtNumber { get; set; }
        public string Name { get; set; }
        public ObservableCollection<EventData> Events { get; set; }

        public LineUp(string type, string shirtNumber, string name)
        {
            Type = type;
            ShirtNumber = shirtNumber;
            Name = name;
            Events = new ObservableCollection<EventData>();
            // Synchronization is queued asynchronously on the application dispatcher, so it takes
            // effect after the constructor returns. Application.Current must exist, and the single
            // static lock is shared by every LineUp's Events.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Events, _lockEvents);
            }));
        }

        public bool IsLineUp
        {
            // Only the exact string "L" counts.
            get { return Type == "L"; }
        }
    }
}
