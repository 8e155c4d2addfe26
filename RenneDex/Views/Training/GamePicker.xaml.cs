/*
 * Shows a game list bound to the given view model; selecting an entry runs the view model's
 * NextCommand with the selected row's index.
 */
using RenneDex.ViewModels;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GamePicker : ContentPage
    {
        private GameViewModel viewModel;
        public GamePicker(GameViewModel vm)
        {
            InitializeComponent();

            // A null view model leaves the page with no binding context and no selection handler.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;

                GameListView.ListView.ItemSelected += GameListView_OnItemSelected;
            }
        }

        void GameListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The row index, not the item, is passed to the command.
            if (e != null && viewModel != null)
                viewModel.NextCommand.Execute(e.SelectedItemIndex);
        }
    }
}
