/*
 * Page that, given a non-null view model, binds to it and hands it the XAML-defined
 * MainScrollView.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryView : ContentPage
    {
        public CategoryViewModel ViewModel { get; }

        public CategoryView(CategoryViewModel vm)
        {
            InitializeComponent();
            if (vm != null)
            {
                BindingContext = ViewModel = vm;
                vm.MainScrollView = MainScrollView;
            }
        }
    }
}
