/*
 * Builds a three-by-three grid of SVG controls for a focus training page and hands them, the timer
 * and both buttons to the view model, which then drives the exercise; nothing is set up without a
 * view model.
 */
using RenneDex.Controls;
using RenneDex.Extensions;
using RenneDex.ViewModels.Training;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FocusPointView : ContentPage
    {
        public FocusPointView(FocusPointViewModel vm)
		{
			InitializeComponent();

			if (vm != null)
			{
				BindingContext = vm;
				vm.TimerView = ExerciseTimer;

				vm.LeftButton = LeftButton;
				vm.RightButton = RightButton;

				// Three star-sized columns and rows give nine equal cells.
				for (var i = 0; i < 3; i++)
				{
					GameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				}
				for (var i = 0; i < 3; i++)
				{
					GameLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				}

				Style svgStyle = null;
				// Without an "SvgStyle" resource, the controls keep their default style.
				if (Resources.TryGetValue("SvgStyle", out var res))
				{
					svgStyle = (Style)res;
				}

				var svgcontrols = new SVGControl[9];

				for (var i = 0; i < 3; i++)
				{
					for (var j = 0; j < 3; j++)
					{
						var svgControl = new SVGControl { Style = svgStyle };
						// After each paint the control is mirrored horizontally unless it is
						// reversed.
						svgControl.OnSurfacePainted += () => { svgControl.ScaleX = svgControl.IsReversed ? 1 : -1; };

						// The view model's GridIndex sets the array order, and the control sits at
						// column i, row j.
						svgcontrols[vm.GridIndex(j, i)] = svgControl;

						Grid.SetColumn(svgControl, i);
						Grid.SetRow(svgControl, j);
					}
				}

				GameLayout.Children.AddRange(svgcontrols);

				vm.SvgControls = svgcontrols;
			}
		}
	}
}
