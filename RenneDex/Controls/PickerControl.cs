/*
 * Subclasses the Xamarin.Forms Picker without adding any behavior.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class PickerControl : Picker
    {
        public PickerControl()
        {
        }
    }
}
