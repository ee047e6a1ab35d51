/*
 * Races a task against a delay of timeout milliseconds: if the task finishes first its result is
 * returned, otherwise a TimeoutException is thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeLix
{
    static class TaskUtils
    {
        internal static async Task<TResult> ExecWithTimeout<TResult>(this Task<TResult> task, int timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {

                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Cancelling stops the pending delay, so its timer does not keep running after
                    // the task wins.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;  // Very important in order to propagate exceptions
                }
                else
                {
                    throw new TimeoutException("The operation has timed out.");
                }
            }
        }

    }
}
