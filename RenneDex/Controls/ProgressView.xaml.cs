using Xamarin.Forms;

namespace RenneDex.Controls
{
    public enum Progress
    {
        Previous,
        Current,
        Future,
        // The names the progress screens give the same states
        Complete = Previous,
        Active = Current,
        Upcoming = Future,
        Unselected = Future,
        None = Future,
    }
}
