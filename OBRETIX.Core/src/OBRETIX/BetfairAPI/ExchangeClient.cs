/*
 * Wraps the exchange's JSON-over-HTTP interface for the rest of the program. Every call is a POST
 * built by Request, which adds the app key and, once Login has stored a token, the session header.
 * Sign-in operations go through Identity as form posts whose JSON answer is read as it stands.
 * Betting and account operations go through Api, which serialises the parameters with the shared
 * settings and deserialises the answer into the transfer types. Login must succeed before Api
 * calls carry a session; Logout and a failed KeepAlive clear the token, so later requests go
 * without one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.BetfairAPI
{
    /// <summary>
    /// The exchange, as JSON over HTTP: sign-in and session on the identity host (appSettings
    /// ExchangeIdentityUrl), markets, prices and orders on the betting API and the account on the
    /// account API (both under ExchangeApiUrl). A refused API call throws InvalidOperationException
    /// with the exchange's error code as its message.
    /// </summary>
    public class ExchangeClient
    {
        /// <summary>
        /// Shared by request serialisation and answer parsing. camelCase names match the exchange's
        /// JSON fields, and nulls are left out, so an unset MarketFilter list or InPlayOnly is not
        /// sent. Enums travel as their names (Side.BACK as "BACK"), so renaming an enum member
        /// changes the value on the wire.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// Names the parts of each market that every catalogue answer is to carry;
        /// MarketCatalogue's Event, EventType, Competition, Description and Runners are filled from
        /// these.
        /// </summary>
        private static readonly string[] catalogueProjection = { "COMPETITION", "EVENT", "EVENT_TYPE", "MARKET_DESCRIPTION", "RUNNER_DESCRIPTION", "RUNNER_METADATA", "MARKET_START_TIME" };

        /// <summary>
        /// A single client for the instance's lifetime, reused by every request.
        /// </summary>
        private readonly HttpClient http = new HttpClient();
        private readonly string appKey;
        private readonly string identityUrl;
        private readonly string apiUrl;

        /// <summary>
        /// Reads both base addresses from appSettings, falling back to the built-in hosts; each
        /// must end with a slash because operation names are appended directly.
        /// </summary>
        public ExchangeClient(string appKey)
            : this(appKey, Setting("ExchangeIdentityUrl", "https://identitysso.betfair.com/api/"), Setting("ExchangeApiUrl", "https://api.betfair.com/exchange/"))
        {
        }

        public ExchangeClient(string appKey, string identityUrl, string apiUrl)
        {
            this.appKey = appKey;
            this.identityUrl = identityUrl;
            this.apiUrl = apiUrl;
        }

        /// <summary>
        /// Set by a successful Login and cleared by Logout or a failed KeepAlive; Request adds it
        /// as X-Authentication only while it is non-null.
        /// </summary>
        public string SessionToken { get; private set; }

        internal static string Setting(string key, string defaultValue)
        {
            // The indexer gives null for a missing key, which then falls back to defaultValue.
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>
        /// The 2-step code goes after the password. An account that wants one answers
        /// TwoStepVerificationCodeRequired: with no Error when none was given, with the error when
        /// it was wrong.
        /// </summary>
        public async Task<LoginResult> Login(string username, string password, string code = null)
        {
            // The code is appended to the password with no separator: password "pw" with code
            // "123456" is sent as "pw123456", and a null code appends nothing.
            var answer = await Identity("login", new FormUrlEncodedContent(new Dictionary<string, string> { { "username", username }, { "password", password + code } }));
            var error = (string)answer["error"];

            // Only a SUCCESS status stores a token; any other answer leaves the previous
            // SessionToken in place.
            if ((string)answer["status"] == "SUCCESS")
            {
                SessionToken = (string)answer["token"];
                return new LoginResult { Status = LoginStatus.Success };
            }
            if (error != null && error.StartsWith("TWO_STEP_CODE"))
                return new LoginResult { Status = LoginStatus.TwoStepVerificationCodeRequired, Error = error == "TWO_STEP_CODE_REQUIRED" ? null : error };

            return new LoginResult { Status = LoginStatus.Failed, Error = error };
        }

        /// <summary>
        /// False once the exchange no longer knows the session, which is then dropped.
        /// </summary>
        public async Task<bool> KeepAlive()
        {
            // keepAlive sends no body; the session it extends is the one named in the request's
            // header.
            var alive = (string)(await Identity("keepAlive", null))["status"] == "SUCCESS";
            if (!alive)
                SessionToken = null;
            return alive;
        }

        public async Task Logout()
        {
            // The token is cleared only after the call returns, so the logout request still
            // carries it; if the call throws, the token stays set.
            await Identity("logout", null);
            SessionToken = null;
        }

        public Task<List<EventTypeResult>> ListEventTypes(MarketFilter filter)
        {
            return Api<List<EventTypeResult>>("betting/rest/v1.0/listEventTypes", new { filter });
        }

        public Task<List<CompetitionResult>> ListCompetitions(MarketFilter filter)
        {
            return Api<List<CompetitionResult>>("betting/rest/v1.0/listCompetitions", new { filter });
        }

        public Task<List<MarketTypeResult>> ListMarketTypes(MarketFilter filter)
        {
            return Api<List<MarketTypeResult>>("betting/rest/v1.0/listMarketTypes", new { filter });
        }

        /// <summary>
        /// sort: FIRST_TO_START or MAXIMUM_TRADED.
        /// </summary>
        public Task<List<MarketCatalogue>> ListMarketCatalogue(MarketFilter filter, int maxResults, string sort = "FIRST_TO_START")
        {
            // The anonymous object's property names become the JSON parameter names, so renaming
            // filter, sort or maxResults changes the request.
            return Api<List<MarketCatalogue>>("betting/rest/v1.0/listMarketCatalogue", new { filter, marketProjection = catalogueProjection, sort, maxResults });
        }

        /// <summary>
        /// virtualise adds the cross-matched prices.
        /// </summary>
        public Task<List<MarketBook>> ListMarketBook(IEnumerable<string> marketIds, bool virtualise = false)
        {
            // Asks for every offered price and for the traded volumes of each runner; virtualise
            // is sent as given.
            return Api<List<MarketBook>>("betting/rest/v1.0/listMarketBook", new { marketIds, priceProjection = new { priceData = new[] { "EX_ALL_OFFERS", "EX_TRADED" }, virtualise } });
        }

        public Task<PlaceExecutionReport> PlaceOrders(string marketId, IEnumerable<PlaceInstruction> instructions)
        {
            return Api<PlaceExecutionReport>("betting/rest/v1.0/placeOrders", new { marketId, instructions });
        }

        public Task<CancelExecutionReport> CancelOrders(string marketId, IEnumerable<string> betIds)
        {
            // Each bet id becomes an instruction holding only betId, with no size to reduce by.
            return Api<CancelExecutionReport>("betting/rest/v1.0/cancelOrders", new { marketId, instructions = betIds.Select(betId => new { betId }) });
        }

        /// <summary>
        /// marketIds null lists the orders of every market.
        /// </summary>
        public async Task<List<CurrentOrderSummary>> ListCurrentOrders(IEnumerable<string> marketIds)
        {
            // The orders come wrapped in a currentOrders field, so the answer is read as a JObject
            // and only that array is converted. The same settings are used so that names and enums
            // still map. A null marketIds is dropped from the request, which then carries no
            // market restriction.
            var answer = await Api<JObject>("betting/rest/v1.0/listCurrentOrders", new { marketIds });
            return answer["currentOrders"].ToObject<List<CurrentOrderSummary>>(JsonSerializer.Create(JsonSettings));
        }

        public Task<AccountFunds> GetAccountFunds()
        {
            // An empty object serialises to {} as the body, since these operations take no
            // parameters.
            return Api<AccountFunds>("account/rest/v1.0/getAccountFunds", new { });
        }

        public Task<AccountDetails> GetAccountDetails()
        {
            return Api<AccountDetails>("account/rest/v1.0/getAccountDetails", new { });
        }

        private HttpRequestMessage Request(string url, HttpContent content)
        {
            // Identity and API requests share this POST and its headers; the app key goes on every
            // one.
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("X-Application", appKey);
            if (SessionToken != null)
                request.Headers.Add("X-Authentication", SessionToken);
            return request;
        }

        private async Task<JObject> Identity(string operation, HttpContent content)
        {
            // Identity answers are parsed whatever the HTTP status, so a refused login still
            // yields its status and error fields.
            using (var request = Request(identityUrl + operation, content))
            using (var response = await http.SendAsync(request))
                return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private async Task<T> Api<T>(string operation, object parameters)
        {
            // The trailing slash follows the operation name: ListEventTypes posts to apiUrl plus
            // betting/rest/v1.0/listEventTypes/.
            using (var request = Request(apiUrl + operation + "/", new StringContent(JsonConvert.SerializeObject(parameters, JsonSettings), Encoding.UTF8, "application/json")))
            using (var response = await http.SendAsync(request))
            {
                var body = await response.Content.ReadAsStringAsync();
                // A refused call becomes an InvalidOperationException carrying the exchange's
                // errorCode from the error body; callers tell refusals apart by that message.
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException((string)JObject.Parse(body).SelectToken("detail.APINGException.errorCode"));
                return JsonConvert.DeserializeObject<T>(body, JsonSettings);
            }
        }
    }
}
