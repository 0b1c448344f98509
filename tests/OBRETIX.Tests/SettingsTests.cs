/*
 * Round-trips saved settings lists through BinaryFormatter and checks the fields the application
 * reads back. The lists cover a filter with one alert condition, a sound and a shortcut key. Every
 * test builds a list, passes it through RoundTrip, and inspects the first element of the copy.
 */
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
            // Only the condition type, the market type "OVER_UNDER_25" and the value 3 are
            // asserted after the round trip; the other arguments just fill the constructor.
            var live = new Condition(-1, 1.01, "MATCH_ODDS", 0, -1, 1.01, 0, -1, -1, -1, -1, -1, -1, -1, -1, 3, "OVER_UNDER_25", 500, 1, 2.5, 0,
                Conditions.MarketLive, "Market live", 4);
            var saved = new List<SaveFilter>
            {
                new SaveFilter("Goals", new EventType("1", "Soccer"), new List<EventType> { new EventType("10932509", "Premier League") }, "Conditions",
                    0, 1, 2, OddsVisibility.BACK, new MatchedRange(0, double.MaxValue), MarketVisibility.INPLAY, false, true, 2, true,
                    new List<Condition> { live }, false)
            };

            var filter = RoundTrip(saved)[0];
            Assert.Equal("Goals", filter.Name);
            Assert.Equal("10932509", filter.Competitions[0].Id);
            // The open upper bound double.MaxValue must survive serialization unchanged.
            Assert.Equal(double.MaxValue, filter.MatchedRange.Max);
            // IsActiveFilter is an integer in the saved form, set to 2 by the constructor above.
            Assert.Equal(2, filter.IsActiveFilter);
            Assert.True(filter.IsFirstItem);
            Assert.Equal(Conditions.MarketLive, filter.Conditions[0].ConditionsType);
            Assert.Equal("OVER_UNDER_25", filter.Conditions[0].MarketType);
            Assert.Equal(3, filter.Conditions[0].MinutesMarketLiveIndex);
        }

        [Fact]
        public void SavedSoundsAndShortcutsComeBackFromTheSettingsBlob()
        {
            // Both the built-in sound file name and a custom path are stored, and the custom path
            // must come back verbatim.
            var sound = RoundTrip(new List<SaveSound> { new SaveSound(SoundRule.Bet_Matched, "Bet Matched", 0, 2, "Sound10_Slap.wav", true, false, true, @"C:\bell.wav") })[0];
            var shortcut = RoundTrip(new List<SaveShotcutKey> { new SaveShotcutKey(ShortcutRule.CANCEL_ALL, "Cancel All Bets", "Control + X", false) })[0];

            Assert.Equal(SoundRule.Bet_Matched, sound.Rule);
            Assert.Equal(@"C:\bell.wav", sound.FileCustom);
            Assert.Equal(ShortcutRule.CANCEL_ALL, shortcut.Rule);
            Assert.Equal("Control + X", shortcut.Key);
            Assert.False(shortcut.IsActive);
        }

        /// <summary>
        /// Serializes the list into memory and reads it back, so every type in it must be
        /// serializable by BinaryFormatter.
        /// </summary>
        private static List<T> RoundTrip<T>(List<T> saved)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, saved);
                // The stream is rewound after writing; otherwise Deserialize would start at its
                // end and find nothing to read.
                stream.Position = 0;
                return (List<T>)formatter.Deserialize(stream);
            }
        }
    }
}
