/*
 * Holds an id plus a title and message for each of three language variants: EN, PT and ES.
 */
namespace OBRETIX.Core.TO
{
    public class Notification
    {
        public int Id { get; set; }
        public string TitleEN { get; set; }
        public string TitlePT { get; set; }
        public string TitleES { get; set; }
        public string MessageEN { get; set; }
        public string MessagePT { get; set; }
        public string MessageES { get; set; }
    }
}
