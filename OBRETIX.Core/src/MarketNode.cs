/*
 * Flat holder for six id and title pairs numbered 0 to 5, as plain settable properties with no
 * logic, defaults or checks.
 */
namespace OBRETIX.Core.TO
{
    public class MarketNode
    {
        public string Id0 { get; set; }
        public string Title0 { get; set; }
        public string Id1 { get; set; }
        public string Title1 { get; set; }
        public string Id2 { get; set; }
        public string Title2 { get; set; }
        public string Id3 { get; set; }
        public string Title3 { get; set; }
        public string Id4 { get; set; }
        public string Title4 { get; set; }
        public string Id5 { get; set; }
        public string Title5 { get; set; }
    }
}
