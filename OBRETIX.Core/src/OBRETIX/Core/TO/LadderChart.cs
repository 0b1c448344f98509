using System.ComponentModel;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// One bar of a ladder row's traded-price history: Value is 1 when the price rose to the row
    /// and -1 when it fell to it; Margin is how many trades have happened since.
    /// </summary>
    public class LadderChart : INotifyPropertyChanged
    {
        private int value;
        private int margin;

        public event PropertyChangedEventHandler PropertyChanged;

        public LadderChart(int value)
        {
            this.value = value;
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); }
        }

        public int Margin
        {
            get { return margin; }
            set { margin = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Margin")); }
        }
    }
}
