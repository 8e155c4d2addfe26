/*
 * Exposes one resource dictionary of styles from a compiled XAML markup file through a static
 * instance that every screen can share.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/xaml/resource-dictionaries
    //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/xaml/xaml-compilation?tabs=vswin
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralDeviceStyleDictionary : ResourceDictionary
    {
        /// <summary>
        /// Created once when the type is first used, so every read returns the same dictionary and
        /// any change to it shows on every screen.
        /// </summary>
        public static GeneralDeviceStyleDictionary SharedInstance { get; } = new GeneralDeviceStyleDictionary();
    }
}
