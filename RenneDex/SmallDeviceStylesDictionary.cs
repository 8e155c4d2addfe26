/*
 * Styles dictionary compiled from its XAML markup, offered as one static instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallDeviceStylesDictionary : ResourceDictionary
    {
        /// <summary>
        /// Callers share this one object, so changes to it affect every user.
        /// </summary>
        public static SmallDeviceStylesDictionary SharedInstance { get; } = new SmallDeviceStylesDictionary();
    }
}
