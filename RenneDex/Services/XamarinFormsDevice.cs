using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>
    /// Main-thread dispatch for the state machines, injected so that it can be replaced.
    /// </summary>
    public interface IXamarinFormsDevice
    {
        void BeginInvokeOnMainThread(Action action);
        Task InvokeOnMainThreadAsync(Func<Task> funcTask);
    }

    /// <summary>
    /// Hands the work to Xamarin.Forms Device, which runs it on the main thread.
    /// </summary>
    public class XamarinFormsDevice : IXamarinFormsDevice
    {
        public void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        public Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return Device.InvokeOnMainThreadAsync(funcTask);
        }
    }
}
