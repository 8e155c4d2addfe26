using RenneDex.ViewModels.TabbedContent;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BladderEducationTabView : ContentView
	{
	}
}
