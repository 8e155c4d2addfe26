/*
 * Builds the game picker page from compiled XAML and, when given a view model, binds the page to
 * it and gives it the page's game list.
 */
using RenneDex.Controls;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.Models.BuiltIn;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GamePickerView : ContentPage
    {
        public GamePickerView(GamePickerViewModel vm)
        {
            // This must run first so that GameListView exists before it is handed to the view
            // model.
            InitializeComponent();
            // A null view model leaves the page without a binding context.
            if (vm != null)
            {
                BindingContext = vm;
                vm.BranelinScrollView = GameListView;
            }
        }
    }
}
