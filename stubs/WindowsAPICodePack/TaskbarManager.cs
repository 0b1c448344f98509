// Stand-in for Microsoft.WindowsAPICodePack's TaskbarManager: the one taskbar of the session, whose
// TabbedThumbnail part sets the piece of a window that its taskbar thumbnail shows, through WPF's
// TaskbarItemInfo.
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        private TaskbarManager()
        {
            TabbedThumbnail = new TabbedThumbnailManager();
        }

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        public TabbedThumbnailManager TabbedThumbnail { get; }
    }

    public class TabbedThumbnailManager
    {
        internal TabbedThumbnailManager()
        {
        }

        /// <summary>Shows in the thumbnail of the window only the clip, given in the window's own
        /// coordinates.</summary>
        public void SetThumbnailClip(IntPtr windowHandle, System.Drawing.Rectangle clip)
        {
            var window = (Window)HwndSource.FromHwnd(windowHandle).RootVisual;
            if (window.TaskbarItemInfo == null)
            {
                window.TaskbarItemInfo = new TaskbarItemInfo();
            }

            window.TaskbarItemInfo.ThumbnailClipMargin = new Thickness(clip.Left, clip.Top, window.ActualWidth - clip.Right, window.ActualHeight - clip.Bottom);
        }
    }
}
