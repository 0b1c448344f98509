using System.Windows;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// A bet waiting for its confirmation, and the screen point of the price clicked for it.
    /// </summary>
    public class BetAux
    {
        public Bet Bet { get; set; }

        public Point Position { get; set; }
    }
}
