/*
 * Carries the exchange's catalogue and listing answers. MarketCatalogue comes with its runners,
 * event, sport and competition; small wrapper types hold the results of the sport, competition and
 * market-type listings. MarketBook's runners deserialise straight into the price-feed selection
 * type. The client's camelCase settings bind each property, so a rename must keep its JSON name.
 */
using System;
using System.Collections.Generic;

namespace OBRETIX.BetfairAPI.TO
{
    /// <summary>
    /// A market as the exchange describes it: its event, sport, competition, description and runners.
    /// </summary>
    public class MarketCatalogue
    {
        public string MarketId { get; set; }

        public string MarketName { get; set; }

        /// <summary>
        /// Deserialised as sent; the callers apply ToLocalTime before showing or comparing it.
        /// </summary>
        public DateTime MarketStartTime { get; set; }

        public MarketDescription Description { get; set; }

        public double TotalMatched { get; set; }

        public List<RunnerCatalog> Runners { get; set; }

        public IdName EventType { get; set; }

        public IdName Competition { get; set; }

        public EventInfo Event { get; set; }
    }

    public class RunnerCatalog
    {
        public long SelectionId { get; set; }

        public string RunnerName { get; set; }

        public double Handicap { get; set; }

        /// <summary>
        /// The runners' order: callers sort by this before building selections and rows, so
        /// odds-column indexes count in this order.
        /// </summary>
        public int SortPriority { get; set; }

        /// <summary>
        /// Free-form runner details, present because the catalogue projection asks for
        /// RUNNER_METADATA.
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }
    }

    /// <summary>
    /// A sport or a competition.
    /// </summary>
    public class IdName
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class EventInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string CountryCode { get; set; }

        public string Venue { get; set; }
    }

    public class EventTypeResult
    {
        public IdName EventType { get; set; }
    }

    public class CompetitionResult
    {
        public IdName Competition { get; set; }

        public string CompetitionRegion { get; set; }
    }

    public class MarketTypeResult
    {
        public string MarketType { get; set; }
    }

    /// <summary>
    /// A market's state and its runners' prices, in the feed's shape that Selection.Refresh takes.
    /// </summary>
    public class MarketBook
    {
        public string MarketId { get; set; }

        public MarketStatus Status { get; set; }

        public bool Inplay { get; set; }

        public double TotalMatched { get; set; }

        public List<FootballBooksAPI.TO.Selection> Runners { get; set; }
    }
}
