/*
 * Shows a message box with OK, Yes/No or a download mode, optionally with four extra text lines,
 * in a borderless, draggable window. When a url is given, Window_Loaded starts an asynchronous
 * download into a subfolder of the local application data folder, OnDownloadProgressChanged
 * updates the progress bar and text, and OnDownloadComplete sets DialogResult from whether the
 * download failed. The buttons choice decides which button borders appear and what Enter does. The
 * No button cancels a running download before returning false, and the completion handler then
 * ignores the cancelled result. Handlers catch their exceptions and pass them to the factory
 * logger.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        OBRETIX.Core.Factory wtFactory = null;

        /// <summary>
        /// Kept after construction because btnOk_KeyDown picks its Enter behaviour from it.
        /// </summary>
        MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK;

        /// <summary>
        /// An empty url means no download is started.
        /// </summary>
        string url = "";

        /// <summary>
        /// Name of the subfolder the downloaded file is saved into.
        /// </summary>
        string folder = "";

        bool runReg = false;

        /// <summary>
        /// Stays null unless a download was started, so chcNot_Click checks it before cancelling.
        /// </summary>
        WebClient webClient = null;

        public MessageWindow(OBRETIX.Core.Factory wtFactory, string message, string title, MessageBoxButtons buttons, string url = "", string folder = "", bool runReg = false, bool isAlertBets = false, string message1 = "", string message2 = "", string message3 = "", string message4 = "")
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;

                this.txtMessage.Text = message;
                this.Title = title;
                this.buttons = buttons;
                this.url = url;
                this.folder = folder;
                this.runReg = runReg;

                // In alert mode the plain message is hidden and the four separate lines are shown
                // in the stake panel instead.
                if (isAlertBets)
                {
                    this.txtMessage.Visibility = Visibility.Hidden;
                    this.messageStakePanel.Visibility = Visibility.Visible;
                    message1TextBlock.Text = message1;
                    message2TextBlock.Text = message2;
                    message3TextBlock.Text = message3;
                    message4TextBlock.Text = message4;
                }

                // Button borders start out hidden in the markup presumably; only the ones named
                // here are made visible, and any other value shows none.
                switch (buttons)
                {
                    case System.Windows.Forms.MessageBoxButtons.OK:
                        this.bordOk.Visibility = Visibility.Visible;
                        break;
                    case System.Windows.Forms.MessageBoxButtons.YesNo:
                        this.bordYes.Visibility = Visibility.Visible;
                        this.bordNot.Visibility = Visibility.Visible;
                        break;
                    // This case serves as the download mode: only No, acting as cancel, is shown
                    // next to the progress grid.
                    case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
                        this.bordNot.Visibility = Visibility.Visible;
                        this.progressGrid.Visibility = Visibility.Visible;

                        break;
                }
            }
            catch (Exception error)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // The window binds to its own members.
                this.DataContext = this;

                if (!string.IsNullOrEmpty(this.url))
                {

                    webClient = new WebClient();

                    Uri uri = new Uri(url);

                    string local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    string program = System.IO.Path.Combine(local, "AldaTro");
                    // Creates the target folder, including the fixed parent folder, when it does
                    // not exist yet.
                    if (!System.IO.Directory.Exists(program + "\\" + this.folder))
                    {
                        System.IO.Directory.CreateDirectory(program + "\\" + this.folder);
                    }

                    string FileName = System.IO.Path.GetFileName(uri.LocalPath);
                    string filePath = program + "\\" + this.folder + "\\" + FileName;

                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadComplete);
                    // Returns at once; progress and completion arrive through the two handlers
                    // wired above.
                    webClient.DownloadFileAsync(uri, filePath);
                }
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private void WindowDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(
                   new WindowInteropHelper(this).Handle,
                   0xA1 /*WM_NCLBUTTONDOWN*/,
                   (IntPtr)2 /*HTCAPTION*/,
                   IntPtr.Zero);
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void chcYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = true;
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void chcOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void chcNot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancelling makes the completion handler see Cancelled and skip setting
                // DialogResult a second time.
                if (webClient != null) webClient.CancelAsync();
                this.DialogResult = false;
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        /// <summary>
        /// Enter closes an OK box and answers true in a Yes/No box; in download mode it does
        /// nothing.
        /// </summary>
        private void btnOk_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    switch (this.buttons)
                    {
                        case System.Windows.Forms.MessageBoxButtons.OK:
                            this.Close();
                            break;
                        case System.Windows.Forms.MessageBoxButtons.YesNo:
                            this.DialogResult = true;
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, so the bar is presumably scaled to that
            // range.
            updateProgressBar.Value = e.ProgressPercentage;
            updateTextBlock.Text = e.ProgressPercentage.ToString() + " %";
        }

        private void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download, or one finishing after the window is no longer shown, leaves
            // DialogResult alone.
            if (e.Cancelled || !this.IsVisible) return;
            // True on success and false when the download failed; setting DialogResult on a modal
            // window also closes it.
            this.DialogResult = e.Error == null;
        }
    }
}
