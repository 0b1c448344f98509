/*
 * Lists values the exchange sends or expects by name, because the client's StringEnumConverter
 * writes and reads members as their text. LoginStatus, instead, is the client's own summary of a
 * login answer.
 */
namespace OBRETIX.BetfairAPI.TO
{
    public enum Side
    {
        BACK,
        LAY,
        Unknow
    }

    public enum MarketStatus
    {
        NONE,
        OPEN,
        SUSPENDED,
        GOINGLIVE,
        INPLAY,
        CLOSED
    }

    public enum RunnerStatus
    {
        ACTIVE,
        WINNER,
        LOSER,
        PLACED,
        REMOVED_VACANT,
        REMOVED
    }

    public enum PersistenceType
    {
        LAPSE,
        PERSIST,
        MARKET_ON_CLOSE
    }

    public enum MarketBettingType
    {
        ODDS,
        LINE,
        RANGE,
        ASIAN_HANDICAP_DOUBLE_LINE,
        ASIAN_HANDICAP_SINGLE_LINE,
        FIXED_ODDS
    }

    public enum LoginStatus
    {
        Success,
        TwoStepVerificationCodeRequired,
        Failed
    }
}
