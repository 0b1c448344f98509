/*
 * Declares structs with sequential layout that mirror the Win32 MINMAXINFO and POINT records, plus
 * a string extension that strips one pair of surrounding double quotes.
 */
using System;
using System.Runtime.InteropServices;


namespace OBRETIX.WPFApp
{
    /// <summary>
    /// The Win32 MINMAXINFO that WM_GETMINMAXINFO points at.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        /// <summary>
        /// Marshalling maps these fields by position, so their order has to match the native
        /// struct.
        /// </summary>
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }
    internal static class Extensions
    {
        /// <summary>
        /// Quotes are removed only when both ends carry one: a value quoted at both ends, such as
        /// "abc", becomes abc, while one quoted only at the start is returned unchanged.
        /// </summary>
        internal static string StripQuotes(this string s)
        {
            if (!s.EndsWith("\"") || !s.StartsWith("\""))
            {
                return s;
            }
            return s.Substring(1, s.Length - 2);
        }
    }
}
