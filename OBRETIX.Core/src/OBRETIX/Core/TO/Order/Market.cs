using System.Collections.ObjectModel;

namespace OBRETIX.Core.TO.Order
{
    /// <summary>
    /// A market of the open orders tree and its orders.
    /// </summary>
    public class Market
    {
        public Market()
        {
            Orders = new ObservableCollection<Order>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public ObservableCollection<Order> Orders { get; set; }
    }
}
