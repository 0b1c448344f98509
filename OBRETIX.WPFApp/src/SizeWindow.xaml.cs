using System.Windows;
using System.Windows.Controls;
using OBRETIX.Core;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for SizeWindow.xaml
    /// </summary>
    public partial class SizeWindow : Window
    {
        /// <summary>
        /// Holds no logic beyond loading its XAML layout.
        /// </summary>
        public SizeWindow()
        {
            InitializeComponent();
        }
    }
}
