/*
 * Extension method on Task that calls ConfigureAwait(false) and returns without awaiting.
 */
using System.Threading.Tasks;

namespace OBRETIX.Core.TO
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            task.ConfigureAwait(false);
        }
    }
}
