/*
 * Builds a resource dictionary whose entries are defined in DataTemplates.xaml.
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
            // Fills the dictionary from the XAML; without this call it stays empty.
            InitializeComponent();
            LoadTemplates();
            AddTextControlTemplateSelector();
        }
    }
}
