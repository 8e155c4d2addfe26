using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace RenneDex.Utilities
{
    public static class ViewUtility
    {
        public static async Task WaitForRender()
        {
            // the page may scroll to the top immediately update screen, so we need to delay a little bit
            // approx. 16.66 Millisecond delay will be equal to 1 frame
            await Task.Delay(200).ConfigureAwait(false);
        }
    }
}
