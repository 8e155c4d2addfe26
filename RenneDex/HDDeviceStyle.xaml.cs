/*
 * Resource dictionary whose styles come from its compiled XAML, filled once when an instance is
 * constructed.
 */
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HDDeviceStyleDictionary : global::Xamarin.Forms.ResourceDictionary
    {
        public HDDeviceStyleDictionary()
        {
            // Loads the XAML-defined styles into this dictionary; without this call the dictionary
            // holds no entries.
            InitializeComponent();
        }
    }
}
