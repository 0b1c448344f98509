using System;
using System.Collections.ObjectModel;

namespace OBRETIX.Core.TO.Order
{
    /// <summary>
    /// An event of the open orders tree: its markets and their orders.
    /// </summary>
    public class Event
    {
        public Event()
        {
            Markets = new ObservableCollection<Market>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime StartDate { get; set; }

        public ObservableCollection<Market> Markets { get; set; }
    }
}
