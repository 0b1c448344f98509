namespace OBRETIX.Core
{
    public partial class Factory
    {
    }
}
