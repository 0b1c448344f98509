using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// What the alert editors list and the Factory did not declare. Each answer is kept: a later
    /// call with the same arguments returns a completed task, because the editors select an edited
    /// alert's items right after filling their lists.
    /// </summary>
    public partial class Factory
    {
        /// <summary>
        /// The competitions of a sport (Id, Name and the NameAlert the editor shows).
        /// </summary>
        public Task<List<EventType>> GetCompetitions(string eventTypeId)
        {
            // TODO(factory)
            throw new NotImplementedException();
        }

        /// <summary>
        /// The market types of a sport: Name as shown (an alert keeps it) and MarketType.
        /// </summary>
        public Task<List<EventType>> GetMarketTypes(string eventTypeId)
        {
            // TODO(factory)
            throw new NotImplementedException();
        }

        /// <summary>
        /// The selection names of a sport's market type, in runner order; an alert keeps the
        /// position. A null market type (the live list's "no market" entry) has none.
        /// </summary>
        public Task<List<string>> GetMarketTypeSelections(string eventTypeId, string marketType)
        {
            // TODO(factory)
            throw new NotImplementedException();
        }
    }
}
