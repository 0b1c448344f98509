/*
 * Shows a notification with a title and a message, where each "|" in the message becomes a line
 * break. The two-argument constructor shows the default header and the check box. The
 * three-argument constructor sets the header text, colours it red and hides the check box. The
 * window closes on a click of the close element, on the OK click or on Return. Checking the box
 * sets ShowNotificationSettings to false, and unchecking sets it back to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        public NotificationWindow(string title, string message)
        {
            InitializeComponent();

            try
            {
                titleTextBox.Text = title;
                // For example, "Saved|Done" shows as two lines. The empty catch swallows any
                // failure, such as a null message making Replace throw, and leaves the window with
                // whatever text was already set.
                messageTextBox.Text = message.Replace("|", "\n");
            }
            catch { }
        }

        public NotificationWindow(string header, string title, string message)
        {
            InitializeComponent();

            try
            {
                // This form hides the check box, so the user cannot change
                // ShowNotificationSettings from this notification.
                headerLabel.Background = (System.Windows.Media.Brush)(new BrushConverter().ConvertFromString("Red"));
                headerLabel.Content = header;
                titleTextBox.Text = title;
                messageTextBox.Text = message.Replace("|", "\n");
                showCheckBox.Visibility = Visibility.Hidden;
            }
            catch { }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        private void chcOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        private void btnOk_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return closes the window, and other keys are ignored.
                if (e.Key == Key.Return)
                {
                    this.Close();
                }
            }
            catch { }
        }


        private void showCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The setting is the inverse of the box: checked means "stop showing", so the setting
            // is set to false.
            Properties.Settings.Default.ShowNotificationSettings = false;
        }

        private void showCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.ShowNotificationSettings = true;
        }
    }
}
