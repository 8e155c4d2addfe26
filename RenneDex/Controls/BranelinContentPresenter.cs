/*
 * The content presenter of the app's control templates: shows the templated view's content at the
 * place of the template it stands in.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class BranelinContentPresenter : ContentPresenter
    {
    }
}
