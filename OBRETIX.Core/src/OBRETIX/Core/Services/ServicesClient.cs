using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRETIX.BetfairAPI;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Soccer;

namespace OBRETIX.Core.Services
{
    /// <summary>
    /// The version, licence, notice and live-score services, as JSON over HTTP under the appSettings
    /// ServicesUrl, which has no default: left unset, every call fails.
    /// </summary>
    public class ServicesClient
    {
        private readonly HttpClient http = new HttpClient();
        private readonly string servicesUrl;

        public ServicesClient() : this(ExchangeClient.Setting("ServicesUrl", null))
        {
        }

        public ServicesClient(string servicesUrl)
        {
            this.servicesUrl = servicesUrl;
        }

        public async Task<Version> GetVersion()
        {
            return JsonConvert.DeserializeObject<Version>(await http.GetStringAsync(servicesUrl + "version"));
        }

        /// <summary>
        /// Null when the service grants no licence.
        /// </summary>
        public async Task<Licence> CheckLicence(string vendorClientId)
        {
            using (var response = await http.PostAsync(servicesUrl + "licence", new StringContent(JsonConvert.SerializeObject(new { vendorClientId }), Encoding.UTF8, "application/json")))
            {
                var licence = JObject.Parse(await response.Content.ReadAsStringAsync())["licence"];
                return licence != null && licence.Type == JTokenType.Object ? licence.ToObject<Licence>() : null;
            }
        }

        /// <summary>
        /// The latest notice to the users, with its id and its texts in each language.
        /// </summary>
        public async Task<Notification> GetNotification()
        {
            return JsonConvert.DeserializeObject<Notification>(await http.GetStringAsync(servicesUrl + "notification"));
        }

        /// <summary>
        /// The live-score feed, its start times in local time.
        /// </summary>
        public async Task<List<Score>> GetScores()
        {
            return JsonConvert.DeserializeObject<List<Score>>(await http.GetStringAsync(servicesUrl + "scores"), new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local });
        }

        /// <summary>
        /// The events of the live matches, one Soccer.Event a match, its MatchId the event's id.
        /// </summary>
        public async Task<List<Event>> GetEvents()
        {
            return JsonConvert.DeserializeObject<List<Event>>(await http.GetStringAsync(servicesUrl + "events"));
        }
    }
}
