using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.APIStatus;

namespace OBRETIX.Core
{
    /// <summary>
    /// The session: sign-in, the jobs that run while it lasts, the licence and the version.
    /// </summary>
    public partial class Factory
    {
        /// <summary>
        /// How often the keep-alive asks whether the exchange still knows the session.
        /// </summary>
        private const int KeepAliveRate = 600000;

        /// <summary>
        /// The exchange's commission on net winnings, before the account's discount (a percentage).
        /// </summary>
        private const double BaseCommission = 0.05;

        /// <summary>
        /// Cancelled when the session ends, which stops every job started for it.
        /// </summary>
        private CancellationTokenSource session = new CancellationTokenSource();

        /// <summary>
        /// The pin is the 2-step code, empty when the account asks for none. On success the user,
        /// the licence, the sports and the highlighted markets are loaded and the session's jobs
        /// start: keep-alive, balance, prices and details of the open markets, profit and loss,
        /// market rows, alerts and scores.
        /// </summary>
        public async Task<LoginResult> Login(string username, string password, string subdomain, string pin)
        {
            var result = await Call("Login", () => exchange.Login(username, password, pin), BetfairStatus.APIUKStatus);
            if (result.Status != LoginStatus.Success)
                return result;

            var details = await Call("GetAccountDetails", exchange.GetAccountDetails, BetfairStatus.APIUKStatus);
            VendorClientId = username;
            BetfairUser = new BetfairUser(username, details.CurrencyCode, BaseCommission * (1 - details.DiscountRate / 100), VendorClientId, DateTime.Now, details.LocaleCode, details.Region) { Email = details.Email };
            await CheckLicence(VendorClientId);
            await LoadEventTypes();
            await LoadHighlightMarkets();

            session.Cancel();
            session = new CancellationTokenSource();
            Every("KeepAlive", () => KeepAliveRate, KeepAlive);
            Every("Balance", () => UserOptions.RefreshBalance, RefreshFunds);
            Every("Prices", () => UserOptions.FullMarket, () => RefreshOpenMarkets(true));
            Every("MarketDetails", () => UserOptions.MarketDetails, () => RefreshOpenMarkets(false));
            Every("ProfitLoss", () => UserOptions.ProfitLoss, RefreshPositions);
            Every("MarketInfo", () => UserOptions.MarketInfo, RefreshMarketRows);
            Every("Alerts", () => UserOptions.AlertsRate, RefreshAlerts);
            Every("Scores", () => UserOptions.Livescores, RefreshScores);
            return result;
        }

        /// <summary>
        /// Stops the session's jobs and ends the session on the exchange. A failure is logged and
        /// not thrown: the session ends here all the same.
        /// </summary>
        public async Task Logout()
        {
            session.Cancel();
            try
            {
                await Call("Logout", async () => { await exchange.Logout(); return true; }, BetfairStatus.APIUKStatus);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The licence of the account, or null when it has none or the service cannot be reached.
        /// Without one the user may only trade in practice mode and the licence expires today, so
        /// ExpiryDays reads 0.
        /// </summary>
        public async Task<Licence> CheckLicence(string vendorClientId)
        {
            Licence licence = null;
            try
            {
                licence = await Call("CheckLicence", () => services.CheckLicence(vendorClientId), null);
            }
            catch (Exception)
            {
            }
            PracticeModeExclusive = licence == null;
            if (BetfairUser != null)
                BetfairUser.ExpiryDate = licence != null ? licence.NextRenewalDate : DateTime.Now;
            return licence;
        }

        /// <summary>
        /// The latest release, or null when the service cannot be reached.
        /// </summary>
        public async Task<TO.Version> CheckVersion()
        {
            try
            {
                return await Call("CheckVersion", services.GetVersion, null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The latest notice to the users; a failure is thrown on.
        /// </summary>
        public Task<Notification> GetNotification()
        {
            return Call("GetNotification", services.GetNotification, null);
        }

        /// <summary>
        /// A session the exchange no longer knows is lost: its jobs stop and OnSessionLost is raised.
        /// </summary>
        private async Task KeepAlive()
        {
            if (await Call("KeepAlive", exchange.KeepAlive, BetfairStatus.APIUKStatus))
                return;
            ForceLogout = true;
            session.Cancel();
            OnSessionLost?.Invoke(this);
        }

        private async Task RefreshFunds()
        {
            var funds = await Call("GetAccountFunds", exchange.GetAccountFunds, BetfairStatus.APIUKStatus);
            OnUi(() =>
            {
                BetfairUser.Available = funds.AvailableToBetBalance;
                BetfairUser.Exposure = funds.Exposure;
                BetfairUser.Balance = funds.AvailableToBetBalance - funds.Exposure;
            });
        }

        /// <summary>
        /// Runs a call, logs its duration or its failure and marks the endpoint it reached (none
        /// for the services) online or offline. A failure is thrown on.
        /// </summary>
        private async Task<T> Call<T>(string name, Func<Task<T>> call, API endpoint)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                var result = await call();
                OnUi(() => Logger.SetLog(name, watch.ElapsedMilliseconds));
                SetOnline(endpoint, true);
                return result;
            }
            catch (Exception ex)
            {
                OnUi(() => Logger.SetLog(name, watch.ElapsedMilliseconds, ex, name));
                SetOnline(endpoint, false);
                throw;
            }
        }

        private void SetOnline(API endpoint, bool isOnline)
        {
            if (endpoint == null)
                return;
            endpoint.IsOnline = isOnline;
        }

        /// <summary>
        /// Runs the job now and then again after each pause of rate() ms, on a worker thread, until
        /// the session ends. A failure is logged and the job goes on.
        /// </summary>
        private void Every(string name, Func<int> rate, Func<Task> job)
        {
            var token = session.Token;
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        try
                        {
                            await job();
                        }
                        catch (Exception ex)
                        {
                            OnUi(() => Logger.SetLogFunc(GetType().FullName + " " + name, ex));
                        }
                        await Task.Delay(rate(), token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        private static void OnUi(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        private static T OnUi<T>(Func<T> function)
        {
            return Application.Current.Dispatcher.Invoke(function);
        }
    }
}
