/*
 * Holds a Normal and a Virtual numeric value plus a change flag, all starting at zero and false.
 */
namespace OBRETIX.Core.TO
{
    public class Ladder
    {
        public double Normal { get; set; }
        public double Virtual { get; set; }
        public bool IsChanged { get; set; }
        public Ladder()
        {
            Normal = 0.00;
            Virtual = 0.00;
            IsChanged = false;
        }
    }
}
