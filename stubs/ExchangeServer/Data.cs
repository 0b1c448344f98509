// Stand-in for the exchange and its services: the shape of data.json, and the orders kept in memory.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ExchangeServer
{
    public class Data
    {
        public List<Account> Accounts;
        public List<IdName> EventTypes;
        public List<EventData> Events;
        public JObject Version;
        public List<JObject> Scores;
        public List<JObject> MatchEvents;
        public JObject Notification;
    }

    public class Account
    {
        public string Username, Password, Code, Email, FirstName, LastName, CurrencyCode, LocaleCode, Region, Timezone, CountryCode;
        public double DiscountRate, Balance;
    }

    public class IdName
    {
        public string Id, Name;
    }

    public class EventData
    {
        public string Id, Name, EventTypeId, CountryCode, Venue;
        public double StartInMinutes;
        public IdName Competition;
        public List<MarketData> Markets;
    }

    public class MarketData
    {
        public string MarketId, MarketName, Status;
        public bool Inplay;
        public JObject Description;
        public List<RunnerData> Runners;
        public EventData Event;
    }

    public class RunnerData
    {
        public long SelectionId;
        public string RunnerName, Status;
        public double Handicap;
        public Dictionary<string, string> Metadata;
        public double? LastPriceTraded;
        public List<double[]> Back, Lay, Traded;
    }

    public class Order
    {
        public string BetId, MarketId, Username, Side, PersistenceType;
        public long SelectionId;
        public double Price, Size, SizeMatched, AveragePriceMatched;
        public DateTime PlacedDate;
    }
}
