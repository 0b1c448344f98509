/*
 * Holds an account's details and connection indicators for data binding. Setters raise
 * PropertyChanged for the display properties that depend on them, and those text and color
 * properties are rebuilt from the fields on each read. Balance, Available and Exposure notify
 * their N2-formatted text forms, while the two socket counters and the ping each notify a color
 * name. SetPing is the only way to change the ping, and it refreshes both its text and its color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace OBRETIX.Core.TO
{
    public class BetfairUser : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, and the name passed must match the
        /// bound property's name for a view to refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string username;
        private string currency;
        private double balance;
        private double available;
        private double exposure;
        private double commission;
        private string vendorClientId;
        private DateTime expiryDate;
        private string locale;
        private string region;
        
        private string email;
        
        private List<long> pings;
        private int ping;
        private int socketPrices;
        private int socketBets;
        private int marketsVisibleCount;

        /// <summary>
        /// Sets only the name and email, and every other field keeps its default, such as null
        /// strings and zero amounts.
        /// </summary>
        public BetfairUser(string name, string email)
        {
            this.username = name;
            this.email = email;
        }

        /// <summary>
        /// Starts the money fields, ping and socket counters at zero and creates an empty ping
        /// list.
        /// </summary>
        public BetfairUser(string username, string currency, double commission, string vendorClientId, DateTime expiryDate, string locale, string region)
        {
            this.username = username;
            this.currency = currency;
            this.balance = 0;
            this.available = 0;
            this.exposure = 0;
            this.commission = commission;
            this.vendorClientId = vendorClientId;
            this.expiryDate = expiryDate;
            this.locale = locale;
            this.region = region;

            this.pings = new List<long>();
            this.ping = 0;
            this.socketPrices = 0;
            this.socketBets = 0;
            this.marketsVisibleCount = 0;
        }

        /// <summary>
        /// Read-only alias of the username, and the Username setter notifies only "Username", so a
        /// view bound to Name is not told of a change.
        /// </summary>
        public string Name
        {
            get
            {
                return username;
            }
        }

        public string Username
        {
            get { return this.username; }
            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public string Currency
        {
            get { return this.currency; }
            // Notifies only "CurrencyText", the bracketed form in which "GBP" reads as "(GBP)", so
            // bindings on Currency itself get no notice.
            set
            {
                if (currency != value)
                {
                    currency = value;
                    OnPropertyChanged("CurrencyText");
                }
            }
        }

        public string CurrencyText
        {
            get { return string.Format("({0})", this.currency); }
        }

        public double Balance
        {
            get { return this.balance; }
            // Unlike Username, this raises its notice on every set, even when the value is
            // unchanged. "N2" gives two decimals with the current culture's grouping, so 1234.5
            // shows as "1,234.50" in an English culture.
            set
            {
                this.balance = value;
                OnPropertyChanged("BalanceText");
            }
        }

        public string BalanceText
        {
            get { return this.balance.ToString("N2"); }
        }

        public double Available
        {
            get { return this.available; }
            set
            {
                this.available = value;
                OnPropertyChanged("AvailableText");
            }
        }

        public string AvailableText
        {
            get { return this.available.ToString("N2"); }
        }

        public double Exposure
        {
            get { return this.exposure; }
            set
            {
                this.exposure = value;
                OnPropertyChanged("ExposureText");
            }
        }

        public string ExposureText
        {
            get
            {
                return this.exposure.ToString("N2");
            }
        }

        public double Commission
        {
            get { return this.commission; }
            set { this.commission = value; }
        }

        public string VendorClientIs
        {
            get { return this.vendorClientId; }
            set { this.vendorClientId = value; }
        }

        public DateTime ExpiryDate
        {
            get { return this.expiryDate; }
            set
            {
                if (expiryDate != value)
                {
                    expiryDate = value;

                    OnPropertyChanged("ExpiryDateText");
                    OnPropertyChanged("ExpiryDays");
                }
            }
        }

        /// <summary>
        /// The day count is the whole-day part of the time left, taken against the clock at each
        /// read. For example, 2.9 days left reads "Expire in 2 days", 1.5 days reads "Expire in 1
        /// day", and a past date gives a negative count followed by "day". The text refreshes in a
        /// view only when ExpiryDate changes.
        /// </summary>
        public string ExpiryDateText
        {
            get { return "Expire in " + expiryDate.Subtract(DateTime.Now).Days.ToString() + (expiryDate.Subtract(DateTime.Now).Days > 1 ? " days" : " day"); }
        }

        public string ExpiryDays
        {
            // Gives the same truncated day count as ExpiryDateText, as a bare number.
            get { return expiryDate.Subtract(DateTime.Now).Days.ToString(); }
        }

        public string Locale
        {
            get { return this.locale; }
            set { this.locale = value; }
        }

        public string LocaleCode
        {
            // Takes the first two characters, so "en_GB" gives "en", and Substring throws if the
            // locale is null or shorter than two characters.
            get { return this.locale.Substring(0, 2); }
        }

        public string Region
        {
            get { return this.region; }
            set { this.region = value; }
        }

        public int MarketsVisibleCount
        {
            get { return marketsVisibleCount; }
            set
            {
                if (marketsVisibleCount != value)
                {
                    marketsVisibleCount = value;
                    OnPropertyChanged("MarketsVisibleCount");
                }
            }
        }

        public string Email
        {
            get { return this.email; }
            set
            {
                this.email = value;
            }
        }

        public int SocketPrices
        {
            get { return socketPrices; }
            set
            {
                if (socketPrices != value)
                {
                    socketPrices = value;

                    OnPropertyChanged("SocketPrices");
                    OnPropertyChanged("SocketPricesColor");
                }
            }
        }

        /// <summary>
        /// Returns Red when the counter is zero and Green for any other value, including negatives.
        /// </summary>
        public string SocketPricesColor
        {
            get
            {
                if (socketPrices == 0)
                    return "Red";
                else
                    return "Green";
            }
        }

        public int SocketBets
        {
            get { return socketBets; }
            set
            {
                if (socketBets != value)
                {
                    socketBets = value;

                    OnPropertyChanged("SocketBets");
                    OnPropertyChanged("SocketBetsColor");
                }
            }
        }

        public string SocketBetsColor
        {
            get
            {
                if (socketBets == 0)
                    return "Red";
                else
                    return "Green";
            }
        }

        public string PingText
        {
            get
            {
                return ping.ToString() + "ms";
            }
        }

        /// <summary>
        /// Uses three bands: up to 300 ms is Green, 301 to 1000 is Orange and above 1000 is Red.
        /// </summary>
        public string PingColor
        {
            get
            {
                if (ping <= 300)
                    return "Green";
                else if (ping > 300 && ping <= 1000)
                    return "Orange";
                else
                    return "Red";
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with halves going to even, so 300.5 stores
        /// 300 and stays Green, while 300.6 stores 301 and turns Orange. Values beyond the int
        /// range throw OverflowException, and both notices fire on every call.
        /// </summary>
        public void SetPing(double val)
        {
            this.ping = Convert.ToInt32(val);

            OnPropertyChanged("PingText");
            OnPropertyChanged("PingColor");
        }
    }
}
