/*
 * Holds the account answers that GetAccountFunds and GetAccountDetails deserialise, each property
 * bound to its camelCase JSON field.
 */
namespace OBRETIX.BetfairAPI.TO
{
    public class AccountFunds
    {
        public double AvailableToBetBalance { get; set; }

        public double Exposure { get; set; }
    }

    public class AccountDetails
    {
        public string CurrencyCode { get; set; }

        public string LocaleCode { get; set; }

        public string Region { get; set; }

        public double DiscountRate { get; set; }

        public string Email { get; set; }
    }
}
