using System;
using System.Threading.Tasks;
using OBRETIX.Core.Services;
using Xunit;

namespace OBRETIX.Tests
{
    [Collection("StandInServer")]
    public class ServicesClientTests
    {
        private readonly ServicesClient services;

        public ServicesClientTests(StandInServerFixture server)
        {
            // The fixture's Url ends in a slash, so the path is appended directly.
            services = new ServicesClient(server.Url + "services/");
        }

        [Fact]
        public async Task TheLicenceIsAlwaysRefused()
        {
            // Null stands for a refused licence, whatever vendor client id is sent.
            Assert.Null(await services.CheckLicence("any-vendor-client-id"));
        }

        [Fact]
        public async Task TheVersionAnswerGivesTheLatestRelease()
        {
            var version = await services.GetVersion();

            Assert.Equal("1.0.0.0", version.Number);
            Assert.Equal(new DateTime(2025, 3, 1), version.CreationDate);
            // Features comes back as one string with its pipe separators intact.
            Assert.Equal("New filters|Faster ladder", version.Features);
        }

        [Fact]
        public async Task TheLiveScoreFeedGivesTheResultOfAnInPlayEventWithItsStartInLocalTime()
        {
            var score = Assert.Single(await services.GetScores());

            Assert.Equal("31000002", score.EventId);
            Assert.Equal("1.300000003", score.MarketId);
            Assert.Equal("1", score.EventTypeId);
            Assert.Equal("1 - 0", score.Result);
            // The competition name is read from the nested CompetitionDetails object.
            Assert.Equal("Primeira Liga", score.CompetitionDetails.Competition);
            // The stand-in's event started 30 minutes before the server.
            Assert.Equal(DateTimeKind.Local, score.StartDate.Kind);
            // A window of 30 to 40 minutes leaves ten minutes for the server to have run before
            // this test reads the feed.
            Assert.InRange(DateTime.Now - score.StartDate, TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(40));
        }

        [Fact]
        public async Task TheNoticeServiceGivesTheLatestNoticeInEachLanguage()
        {
            var notification = await services.GetNotification();

            Assert.Equal(3, notification.Id);
            Assert.Equal("Maintenance", notification.TitleEN);
            Assert.Equal("Manutenção", notification.TitlePT);
            // Only the start of the Spanish message is checked.
            Assert.StartsWith("La bolsa cierra", notification.MessageES);
        }
    }
}
