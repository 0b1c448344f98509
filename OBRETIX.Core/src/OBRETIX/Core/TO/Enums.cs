namespace OBRETIX.Core.TO
{
    /// <summary>
    /// What the stake box means: the stake itself, the liability of a lay, the profit of a back,
    /// or both. The names are the Tags of OptionsUserControl's radio buttons.
    /// </summary>
    public enum StakeTypeEnum
    {
        STAKE,
        LIABILITY,
        PROFIT,
        MIX
    }

    /// <summary>
    /// The mouse action that opens a market in the same or in another window.
    /// </summary>
    public enum MouseClickEnum
    {
        MOUSE_LEFT_BUTTON,
        MOUSE_RIGHT_BUTTON,
        DoubleClick
    }

    public enum AutoTypeEnum
    {
        TickOffset,
        StopLoss
    }

    public enum ProfitTypeEnum
    {
        HEDGE
    }

    public enum MultiBetTypeEnum
    {
        DUTCHING,
        BACKTHEFIELD,
        TheBacPack,
        LayTheField
    }

    /// <summary>
    /// The actions a keyboard shortcut can trigger in the trading windows.
    /// </summary>
    public enum ShortcutRule
    {
        CashOut,
        NextStake,
        PreviousStake,
        CANCEL_ALL,
        CANCEL_BACK,
        CANCEL_LAY,
        CHANGE_STAKING,
        SET_STAKING_STAKE,
        SET_STAKING_LIABILITY,
        SET_STAKING_PROFIT,
        SET_STAKING_MIX,
        SCREEN_CAPTURE,
        CENTER_LADDER,
        ORDER_LADDERS_ASC,
        ORDER_LADDERS_DESC
    }

    /// <summary>
    /// The events a sound can be played for.
    /// </summary>
    public enum SoundRule
    {
        Market_Going_Live,
        Bet_Error,
        Bet_Matched,
        Bet_Placed,
        Cash_Out,
        Market_Live,
        Market_Suspend,
        Bet_Partial_Matched,
        Sound_status_horse_race,
        AlertInPlay
    }

    /// <summary>
    /// The kind of window a market opens in, in the order of the settings list.
    /// </summary>
    public enum InterfacesEnum
    {
        Ladder,
        Grid,
        Markets,
        MULTIBET,
        CHART
    }

    public enum OddsVisibility
    {
        ALL,
        TRADED,
        UNTRADED,
        BACK,
        ODDS_VISIBLE
    }

    public enum MarketVisibility
    {
        ALL,
        INPLAY,
        NOTINPLAY
    }
}
