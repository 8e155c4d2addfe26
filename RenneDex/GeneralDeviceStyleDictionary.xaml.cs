/*
 * Resource dictionary of shared styles, filled from its compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class GeneralDeviceStyleDictionary : ResourceDictionary
    {
        public GeneralDeviceStyleDictionary()
        {
            // Without this call, the markup's styles never load and the dictionary stays empty.
            InitializeComponent();
        }
    }
}
