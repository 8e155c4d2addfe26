/*
 * Binds the page to a TrainingViewModel, hands exercise list selections to it, clears the
 * selection each time the page appears, and shows a scroll hint once the list's rows are taller
 * than the list.
 */
using System;
using System.Linq;
using RenneDex.ViewModels;
using RenneDex.Controls;
using RenneDex.Models.BuiltIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingView : ContentPage {

        readonly TrainingViewModel viewModel;
        public TrainingView (TrainingViewModel vm) {
            InitializeComponent ();
            // With a null argument, viewModel stays null and no BindingContext is set, so the
            // selection handler does nothing.
            if(vm != null) {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }

        void ExerciseList_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (viewModel != null) {
                viewModel.ItemSelected(sender, e);
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Clearing the selection lets the same exercise be picked again after returning.
            ExerciseList.SelectedItem = null;
        }

        void ExerciseList_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e) {
            if(sender != null && !ScrollForMoreLabel.IsVisible) {
                var listView = (ListView)sender;
                // Every item must be a PickerListItem, or the cast throws.
                var listCount = listView.ItemsSource.Cast<PickerListItem>().ToList().Count();
                var totalHeight = listView.Bounds.Height;
                var rowSize = listView.RowHeight;
                // For example, 8 rows of height 60 give 480, which is more than a 400-high list,
                // so the label is shown; nothing here hides it again.
                if (listCount * rowSize > totalHeight) {
                    ScrollForMoreLabel.IsVisible = true;
                }
            } 
        }
    }
}
