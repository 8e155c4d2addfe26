/*
 * Code-behind for a resource dictionary whose entries are built from its paired, compiled XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        public DataTemplatesResourceDictionary()
        {
            // Loads the XAML-defined resources into this dictionary; without this call it would
            // stay empty.
            InitializeComponent();
        }
    }
}
