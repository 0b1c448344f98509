namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The session's trading mode, shared by every window: practice (training) or live.
    /// </summary>
    public class Mode
    {
        public static Mode Instance { get; } = new Mode();

        private Mode()
        {
        }

        public bool IsTrainingMode { get; set; }
    }
}
