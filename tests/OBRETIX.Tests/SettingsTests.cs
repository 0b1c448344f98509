using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;
using Xunit;

namespace OBRETIX.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ASavedAlertComesBackWholeFromTheSettingsBlob()
        {
            var live = new Condition(-1, 1.01, "MATCH_ODDS", 0, -1, 1.01, 0, -1, -1, -1, -1, -1, -1, -1, -1, 3, "OVER_UNDER_25", 500, 1, 2.5, 0,
                Conditions.MarketLive, "Market live", 4);
            var saved = new List<SaveFilter>
            {
                new SaveFilter("Goals", new EventType("1", "Soccer"), new List<EventType> { new EventType("10932509", "Premier League") }, "Conditions",
                    0, 1, 2, OddsVisibility.BACK, new MatchedRange(0, double.MaxValue), MarketVisibility.INPLAY, false, true, 2, true,
                    new List<Condition> { live }, false)
            };

            List<SaveFilter> restored;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, saved);
                stream.Position = 0;
                restored = (List<SaveFilter>)formatter.Deserialize(stream);
            }

            var filter = restored[0];
            Assert.Equal("Goals", filter.Name);
            Assert.Equal("10932509", filter.Competitions[0].Id);
            Assert.Equal(double.MaxValue, filter.MatchedRange.Max);
            Assert.Equal(2, filter.IsActiveFilter);
            Assert.True(filter.IsFirstItem);
            Assert.Equal(Conditions.MarketLive, filter.Conditions[0].ConditionsType);
            Assert.Equal("OVER_UNDER_25", filter.Conditions[0].MarketType);
            Assert.Equal(3, filter.Conditions[0].MinutesMarketLiveIndex);
        }
    }
}
