/*
 * Shows the what's-new page: it binds the page to its view model and hands the view model the
 * page's features list view.
 */
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class WhatsNewView : ContentPage
  {
    public readonly WhatsNewViewModel ViewModel;

    public WhatsNewView(WhatsNewViewModel vm)
    {
      InitializeComponent();
      // With a null view model, the binding context and ViewModel stay unset.
      if (vm == null)
        return;
      this.BindingContext = this.ViewModel = vm;
      vm.FeaturesListView = this.WhatsNewFeaturesListView;
    }
  }
}
