using System;


namespace OBRETIX.WPFApp
{
    public static class TaskExtensions
    {

        public static void Forget(this System.Threading.Tasks.Task task)
        {

            task.ConfigureAwait(continueOnCapturedContext: false);

        }

    }
    internal static class Extensions
    {
        /// <summary>
        /// Removes one surrounding pair of double quotes, so "abc" becomes abc; a string quoted on
        /// one side only is returned unchanged.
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
