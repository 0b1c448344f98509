namespace OBRETIX.Core.TO
{
    public enum StakeTypeEnum
    {
        STAKE,
        PROFIT,
        LIABILITY,
        MIXED
    }

    public enum MouseClickEnum
    {
        MOUSE_LEFT_BUTTON,
        MOUSE_RIGHT_BUTTON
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
        BACKTHEFIELD
    }

    public enum ShortcutRule
    {
    }

    public enum SoundRule
    {
    }
}
