/*
 * Holds the style resources for high-definition screens in one static instance, created when the
 * type is first used and shared by every caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class HDDeviceStyleDictionary : ResourceDictionary
    {


        /// <summary>
        /// Shared instance of the HDDeviceStyleDictionary resource dictionary.
        /// </summary>
        public static HDDeviceStyleDictionary SharedInstance { get; } = new HDDeviceStyleDictionary();

        private void __InitComponentRuntime()
        {
            // Parses the markup tied to this type and adds its styles to this same instance.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(HDDeviceStyleDictionary));
        }
    }
}
