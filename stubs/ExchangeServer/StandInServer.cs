// Stand-in for the exchange (identity, betting and account APIs, and the account web page) and for
// the version (with its update file), licence, notice and live-score services. Every answer but the
// licence route's, which always refuses, is computed from data.json and the orders it was sent, which
// it keeps in memory. Requests are answered one at a time.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ExchangeServer
{
    public class StandInServer : IDisposable
    {
        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        });

        /// <summary>
        /// The update that the version answer names, served under /services/.
        /// </summary>
        private const string UpdateFile = "update.txt";

        private static readonly JObject noSession = JObject.Parse("{ 'faultcode': 'Client', 'faultstring': 'ANGX-0003', 'detail': { 'APINGException': { 'errorCode': 'INVALID_SESSION_INFORMATION' } } }");

        private readonly HttpListener listener = new HttpListener();
        private readonly Data data;
        private readonly DateTime started = DateTime.UtcNow;
        /// <summary>
        /// Sessions here never lapse, unlike the exchange's, which end when they are not kept
        /// alive. keepAlive only checks the token, and only logout or a restart of the process
        /// removes one.
        /// </summary>
        private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        private readonly List<Order> orders = new List<Order>();
        private int lastBetId;

        /// <param name="url">The prefix to listen on, e.g. http://127.0.0.1:5055/</param>
        public StandInServer(string url)
        {
            using (var reader = new StreamReader(typeof(StandInServer).Assembly.GetManifestResourceStream("data.json")))
                data = JsonConvert.DeserializeObject<Data>(reader.ReadToEnd());
            foreach (var e in data.Events)
                foreach (var m in e.Markets)
                    m.Event = e;
            listener.Prefixes.Add(url);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath.TrimEnd('/') == "/account")
            {
                Write(context, "text/html", AccountPage(context.Request.Cookies["ssoid"]?.Value));
                return;
            }
            if (context.Request.Url.AbsolutePath == "/services/" + UpdateFile)
            {
                Write(context, "text/plain", "Stand-in update to version " + data.Version["number"]);
                return;
            }

            object reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                var token = context.Request.Headers["X-Authentication"];
                var account = token != null && sessions.ContainsKey(token) ? sessions[token] : null;
                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                var operation = path.Substring(path.LastIndexOf('/') + 1);

                if (path.StartsWith("/api/"))
                    reply = Identity(operation, HttpUtility.ParseQueryString(body), token, account);
                else if (path.StartsWith("/services/"))
                    reply = Service(operation, context.Request.Url);
                else if (path.StartsWith("/exchange/"))
                    reply = account == null ? noSession : Exchange(operation, body.Length > 0 ? JObject.Parse(body) : new JObject(), account);
                else
                    reply = null;
                context.Response.StatusCode = reply == null ? 404 : reply == noSession ? 400 : 200;
            }
            catch (Exception ex)
            {
                reply = new { error = ex.Message };
                context.Response.StatusCode = 500;
            }

            var writer = new StringWriter();
            serializer.Serialize(writer, reply);
            Write(context, "application/json", writer.ToString());
        }

        private static void Write(HttpListenerContext context, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The account page of the app's account window: the details of the session's account,
        /// found by the token in the ssoid cookie.
        /// </summary>
        private string AccountPage(string token)
        {
            var a = token != null && sessions.ContainsKey(token) ? sessions[token] : null;
            return a == null ? "<html><body>INVALID_SESSION_INFORMATION</body></html>"
                : $"<html><body><h1>{a.FirstName} {a.LastName}</h1><p>{a.Username} - {a.Email}</p><p>{a.CountryCode} {a.Region} {a.Timezone}</p><p>{a.CurrencyCode} {a.Balance}</p></body></html>";
        }

        private object Identity(string operation, NameValueCollection form, string token, Account account)
        {
            if (operation == "login")
            {
                var error = LoginError(form["username"], form["password"] ?? "", out account);
                if (error != null)
                    return new { token = "", status = "FAIL", error };
                token = Guid.NewGuid().ToString("N");
                sessions[token] = account;
                return new { token, status = "SUCCESS", error = "" };
            }
            if (operation != "keepAlive" && operation != "logout")
                return null;
            if (account == null)
                return new { token = "", status = "FAIL", error = "NO_SESSION" };
            if (operation == "logout")
                sessions.Remove(token);
            return new { token, status = "SUCCESS", error = "" };
        }

        /// <summary>
        /// An account with a 2-step code takes it after the password.
        /// </summary>
        private string LoginError(string username, string password, out Account account)
        {
            account = data.Accounts.FirstOrDefault(a => a.Username == username);
            if (account == null || !password.StartsWith(account.Password, StringComparison.Ordinal))
                return "INVALID_USERNAME_OR_PASSWORD";
            var code = password.Substring(account.Password.Length);
            if (account.Code == null)
                return code.Length == 0 ? null : "INVALID_USERNAME_OR_PASSWORD";
            return code.Length == 0 ? "TWO_STEP_CODE_REQUIRED" : code == account.Code ? null : "TWO_STEP_CODE_INVALID";
        }

        private object Exchange(string operation, JObject p, Account account)
        {
            switch (operation)
            {
                case "listEventTypes":
                    return Markets(p["filter"]).GroupBy(m => m.Event.EventTypeId).Select(g => new { eventType = data.EventTypes.First(t => t.Id == g.Key) });
                case "listCompetitions":
                    return Markets(p["filter"]).Where(m => m.Event.Competition != null).GroupBy(m => m.Event.Competition.Id)
                        .Select(g => new { competition = g.First().Event.Competition, competitionRegion = g.First().Event.CountryCode });
                case "listMarketTypes":
                    return Markets(p["filter"]).GroupBy(m => (string)m.Description["marketType"]).Select(g => new { marketType = g.Key });
                case "listMarketCatalogue":
                    var markets = (string)p["sort"] == "MAXIMUM_TRADED" ? Markets(p["filter"]).OrderByDescending(TotalMatched) : Markets(p["filter"]).OrderBy(m => Start(m.Event));
                    return markets.Take((int?)p["maxResults"] ?? 1000).Select(Catalogue);
                case "listMarketBook":
                    // Only the request's marketIds is read. Price and order projections are
                    // ignored, so every runner always comes with its whole ladder and traded
                    // volume, where the exchange returns just the projected price data.
                    return Markets(new JObject { ["marketIds"] = p["marketIds"] }).Select(Book);
                case "placeOrders":
                    return Place((string)p["marketId"], p["instructions"], account);
                case "cancelOrders":
                    return Cancel((string)p["marketId"], p["instructions"], account);
                case "listCurrentOrders":
                    // moreAvailable is always false, with no paging as the exchange has: every one
                    // of the user's orders on the named markets comes in one answer, or on all
                    // markets when marketIds is absent.
                    return new { currentOrders = orders.Where(o => o.Username == account.Username && In(p["marketIds"], o.MarketId)).Select(OrderJson), moreAvailable = false };
                case "getAccountFunds":
                    var exposure = orders.Where(o => o.Username == account.Username).Sum(o => o.Side == "BACK" ? o.Size : o.Size * (o.Price - 1));
                    return new { availableToBetBalance = account.Balance - exposure, exposure = -exposure };
                case "getAccountDetails":
                    return new { account.CurrencyCode, account.LocaleCode, account.Region, account.DiscountRate, account.Email };
                default:
                    return null;
            }
        }

        private IEnumerable<MarketData> Markets(JToken filter)
        {
            var text = (string)filter?["textQuery"];
            var inPlayOnly = (bool?)filter?["inPlayOnly"];
            return data.Events.SelectMany(e => e.Markets).Where(m => filter == null ||
                In(filter["eventTypeIds"], m.Event.EventTypeId) && In(filter["eventIds"], m.Event.Id) && In(filter["competitionIds"], m.Event.Competition?.Id)
                && In(filter["marketIds"], m.MarketId) && In(filter["marketTypeCodes"], (string)m.Description["marketType"])
                && (inPlayOnly == null || inPlayOnly == m.Inplay)
                && (text == null || (m.Event.Name + " " + m.MarketName).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private static bool In(JToken list, string value)
        {
            return list == null || list.Type == JTokenType.Null || list.Any(v => (string)v == value);
        }

        private DateTime Start(EventData e)
        {
            return started.AddMinutes(e.StartInMinutes);
        }

        private static double TotalMatched(MarketData m)
        {
            return m.Runners.Sum(r => r.Traded.Sum(t => t[1]));
        }

        private object EventJson(EventData e)
        {
            return new { e.Id, e.Name, e.CountryCode, e.Venue };
        }

        private object Catalogue(MarketData m)
        {
            return new
            {
                m.MarketId,
                m.MarketName,
                marketStartTime = Start(m.Event),
                m.Description,
                totalMatched = TotalMatched(m),
                runners = m.Runners.Select((r, i) => new { r.SelectionId, r.RunnerName, r.Handicap, sortPriority = i + 1, r.Metadata }),
                eventType = data.EventTypes.First(t => t.Id == m.Event.EventTypeId),
                m.Event.Competition,
                @event = EventJson(m.Event)
            };
        }

        /// <summary>
        /// The runners in the price feed's shape: a ladder entry per price with money to back or to lay.
        /// </summary>
        private static object Book(MarketData m)
        {
            return new
            {
                m.MarketId,
                m.Status,
                m.Inplay,
                totalMatched = TotalMatched(m),
                runners = m.Runners.Select(r => new
                {
                    r.SelectionId,
                    status = r.Status ?? "ACTIVE",
                    tradeData = new { totalMatched = r.Traded.Sum(t => t[1]), r.LastPriceTraded, tradedVolume = r.Traded.Select(t => new { price = t[0], size = t[1] }) },
                    priceLadder = r.Back.Select(b => (object)new { back = b[0], backMaxStake = b[1] }).Concat(r.Lay.Select(l => new { lay = l[0], layMaxStake = l[1] }))
                })
            };
        }

        private object Place(string marketId, JToken instructions, Account account)
        {
            var market = data.Events.SelectMany(e => e.Markets).FirstOrDefault(m => m.MarketId == marketId);
            if (market == null || market.Status != "OPEN")
                return new { status = "FAILURE", errorCode = "MARKET_NOT_OPEN_FOR_BETTING", marketId };
            var reports = instructions.Select(i => PlaceOne(market, i, account)).ToList();
            return new { status = reports.All(r => (string)r["status"] == "SUCCESS") ? "SUCCESS" : "FAILURE", marketId, instructionReports = reports };
        }

        /// <summary>
        /// A back is matched in full at the best back price when that is at or above its price, a lay
        /// at the best lay price when that is at or below its price; the trade joins the traded
        /// volume. Any other order waits unmatched.
        /// </summary>
        private JObject PlaceOne(MarketData market, JToken instruction, Account account)
        {
            var runner = market.Runners.FirstOrDefault(r => r.SelectionId == (long)instruction["selectionId"]);
            if (runner == null)
                return JObject.FromObject(new { status = "FAILURE", errorCode = "INVALID_RUNNER" }, serializer);

            var order = new Order
            {
                BetId = (++lastBetId).ToString(),
                MarketId = market.MarketId,
                Username = account.Username,
                SelectionId = runner.SelectionId,
                Side = (string)instruction["side"],
                Price = (double)instruction["limitOrder"]["price"],
                Size = (double)instruction["limitOrder"]["size"],
                PersistenceType = (string)instruction["limitOrder"]["persistenceType"] ?? "LAPSE",
                PlacedDate = DateTime.UtcNow
            };
            // Matching here ignores the money on offer. The whole size is matched at the best
            // price even when it exceeds that level's stake, and the ladder is not reduced,
            // whereas the exchange matches only up to the stake available and leaves the rest
            // unmatched. With no back prices, best is 0 and a back at any positive price never
            // matches; with no lay prices, best is double.MaxValue and a lay never matches.
            var best = order.Side == "BACK" ? runner.Back.Select(b => b[0]).DefaultIfEmpty(0).Max() : runner.Lay.Select(l => l[0]).DefaultIfEmpty(double.MaxValue).Min();
            if (order.Side == "BACK" ? order.Price <= best : order.Price >= best)
            {
                order.SizeMatched = order.Size;
                order.AveragePriceMatched = best;
                var traded = runner.Traded.FirstOrDefault(t => t[0] == best);
                if (traded == null)
                    runner.Traded.Add(traded = new[] { best, 0d });
                traded[1] += order.Size;
                runner.LastPriceTraded = best;
            }
            // Unmatched orders stay until cancelled, because their persistence type has no effect
            // here, whereas the exchange lapses LAPSE orders when the market turns in-play.
            orders.Add(order);
            return JObject.FromObject(new { status = "SUCCESS", order.BetId, order.AveragePriceMatched, order.SizeMatched }, serializer);
        }

        /// <summary>
        /// Removes the unmatched orders named.
        /// </summary>
        private object Cancel(string marketId, JToken instructions, Account account)
        {
            var reports = instructions.Select(i => (string)i["betId"]).Select(betId =>
            {
                // Only wholly unmatched orders can be cancelled, and any sizeReduction is ignored,
                // so an order is removed in full. The exchange instead cancels the unmatched part,
                // or reduces it by sizeReduction.
                var order = orders.FirstOrDefault(o => o.BetId == betId && o.Username == account.Username && o.MarketId == marketId && o.SizeMatched == 0);
                if (order == null)
                    return JObject.FromObject(new { status = "FAILURE", errorCode = "BET_TAKEN_OR_LAPSED", betId }, serializer);
                orders.Remove(order);
                return JObject.FromObject(new { status = "SUCCESS", betId }, serializer);
            }).ToList();
            return new { status = reports.All(r => (string)r["status"] == "SUCCESS") ? "SUCCESS" : "FAILURE", marketId, instructionReports = reports };
        }

        private static object OrderJson(Order o)
        {
            return new
            {
                o.BetId,
                o.MarketId,
                o.SelectionId,
                priceSize = new { price = o.Price, size = o.Size },
                o.Side,
                o.PersistenceType,
                o.PlacedDate,
                o.AveragePriceMatched,
                o.SizeMatched,
                sizeRemaining = o.Size - o.SizeMatched
            };
        }

        /// <param name="url">The request's address, beside which the update file is served.</param>
        private object Service(string operation, Uri url)
        {
            switch (operation)
            {
                case "version":
                    return new JObject(data.Version) { ["downloadUrl"] = new Uri(url, UpdateFile).ToString() };
                case "notification":
                    return data.Notification;
                case "licence":
                    return new { error = "NO_LICENCE" };
                case "scores":
                    return data.Scores.Select(s =>
                    {
                        var e = data.Events.First(ev => ev.Id == (string)s["eventId"]);
                        return new
                        {
                            eventId = e.Id,
                            marketId = e.Markets[0].MarketId,
                            e.EventTypeId,
                            e.Name,
                            startDate = Start(e),
                            competition = e.Competition == null ? null : new { e.Competition.Id, competition = e.Competition.Name, country = e.CountryCode },
                            result = (string)s["result"],
                            time = (string)s["time"]
                        };
                    });
                case "events":
                    return data.MatchEvents;
                default:
                    return null;
            }
        }
    }
}
