namespace OBRETIX.Core.TO.APIStatus
{
    /// <summary>
    /// The state of one of the exchange's endpoints as last seen by the client.
    /// </summary>
    public class API
    {
        public bool IsOnline { get; set; }
    }
}
