/*
 * Loads the page's XAML, then hands the view model its named timer, grid and labels, plus the
 * guess-button and answer-label styles when those resources exist. It then fills the grid with a 5
 * by 5 set of Frames and gives the view model an array of those Frames as highlight cells.
 */
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Controls;
using RenneDex.ViewModels.Training;
using RenneDex.Views.Training.Common;

namespace RenneDex.Views.Training.DualTaskViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitView : ContentPage
    {
        public DigitView(DigitViewModel vm)
        {
            InitializeComponent();

            // With a null view model the page keeps only its XAML, with no binding context and an
            // empty grid.
            if (vm != null)
            {
                BindingContext = vm;
                vm.TimerView = ExerciseTimer;
                vm.DigitLayout = DigitGrid;
                vm.InputLabel = InputLabel;
                vm.MemorizeLabel = MemorizeLabel;

                if (Resources.TryGetValue("GuessButton", out object guessButtonStyle))
                    vm.GuessButtonStyle = (Style)guessButtonStyle;

                if (Resources.TryGetValue("AnswerLabel", out object answerStyle))
                    vm.AnswerLabelStyle = (Style)answerStyle;

                // Blank Frame style used when the FillerStyle resource is missing, so the cells
                // are still created.
                Style fillerStye = new Style(typeof(Frame));
                if (Resources.TryGetValue("FillerStyle", out object fillerStyle))
                    fillerStye = (Style)fillerStyle;

                for (int i = 0; i < 5; i++)
                    DigitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                for (int i = 0; i < 5; i++)
                    DigitGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                Frame[] highlights = new Frame[25];
                for (int i = 0; i < 5; i++)
                    for (int j = 0; j < 5; j++)
                    {
                        var filler = new Frame { Style = fillerStye };
                        Grid.SetRow(filler, i);
                        Grid.SetColumn(filler, j);
                        DigitGrid.Children.Add(filler);
                        // The array slot comes from GridIndex with the column first, so the cell
                        // at row 1, column 3 goes to GridIndex(3, 1); any result outside 0..24
                        // throws here.
                        highlights[vm.GridIndex(j, i)] = filler;
                    }
                vm.HighlightFrames = highlights;
            }
        }
    }
}
