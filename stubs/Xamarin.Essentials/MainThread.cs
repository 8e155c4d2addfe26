// Stand-in for Xamarin.Essentials.MainThread: work for the main thread goes through Xamarin.Forms'
// main-thread dispatch (the host's loop).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only the Func&lt;Task&gt; overload is here. Essentials also has Action and Func&lt;T&gt;
    /// forms, BeginInvokeOnMainThread and IsMainThread.
    /// </summary>
    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (!Device.IsInvokeRequired)
                return funcTask();

            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask().ConfigureAwait(false);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
