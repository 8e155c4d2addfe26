/*
 * Builds bindings that link template elements to a progress entry's Header and Body properties,
 * resolved against whatever item is the element's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Models.BuiltIn;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        static Binding CreateProgressDetailHeaderBinding()
        {
            return new Binding(nameof(ProgressDetailItem.Header));
        }

        static Binding CreateProgressDetailBodyBinding()
        {
            return new Binding(nameof(ProgressDetailItem.Body));
        }
    }
}
