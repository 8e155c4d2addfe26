using Xamarin.Forms;

namespace RenneDex.Controls
{
    public enum Progress { Previous, Current, Future }
}
