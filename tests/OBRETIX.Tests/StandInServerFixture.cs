using System;
using System.Net;
using System.Net.Sockets;
using ExchangeServer;
using OBRETIX.BetfairAPI;
using Xunit;

namespace OBRETIX.Tests
{
    /// <summary>
    /// The stand-in server from stubs/, started once on 127.0.0.1 at a free port for the tests
    /// that drive the clients against it.
    /// </summary>
    public class StandInServerFixture : IDisposable
    {
        private readonly StandInServer server;

        public StandInServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server = new StandInServer(Url);
            server.Start();
        }

        public string Url { get; }

        public ExchangeClient NewClient()
        {
            return new ExchangeClient("test-app-key", Url + "api/", Url + "exchange/");
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    [CollectionDefinition("StandInServer")]
    public class StandInServerCollection : ICollectionFixture<StandInServerFixture>
    {
    }
}
