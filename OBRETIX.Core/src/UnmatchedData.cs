/*
 * Holds an Unmatched amount and an IsPersist flag, defaulting to zero and false.
 */
namespace OBRETIX.Core.TO
{
    public class UnmatchedData
    {
        public double Unmatched { get; set; }
        public bool IsPersist { get; set; }
    }
}
