// Stand-in for the exchange and for the version, licence, notice and live-score services: serves
// them on the address after --urls (default http://127.0.0.1:5055/) until the process is stopped.
using System;
using System.Linq;
using System.Threading;

namespace ExchangeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5055/";
            using (var server = new StandInServer(url.TrimEnd('/') + "/"))
            {
                server.Start();
                Console.WriteLine("Stand-in exchange server on " + url + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
