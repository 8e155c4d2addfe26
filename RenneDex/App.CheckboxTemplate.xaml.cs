/*
 * Builds the visual template for a round checkbox: a borderless Frame holding a 30x30 grid with a
 * white, black-stroked 24-unit circle, a 22-unit filled circle on top of it, and a
 * ContentPresenter for the label. A "CheckedStates" visual state group sets the filled circle's
 * opacity to 1 when Checked and 0 when Unchecked. The Frame's own name scope is what lets those
 * setters find the circle by the name "check".
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;

namespace RenneDex
{
    public partial class App : Application
    {
        /// <summary>
        /// Returns a factory template, so each use of it builds a new Frame, name scope and state
        /// group instead of sharing visual elements between controls.
        /// </summary>
        private DataTemplate CreateCheckboxTemplate()
        {
            return new DataTemplate(() =>
            {
                Frame checkbox = new Frame() { HasShadow = false, BorderColor = Color.Transparent };
                // The name scope is attached to the root Frame so that the Setter.TargetName
                // "check" in both states resolves to the ellipse registered on it below. Without
                // that registration the setters have no element to target.
                var nameScope = new NameScope();
                NameScope.SetNameScope(checkbox, nameScope);
                VisualStateGroupList checked_unchecked = new VisualStateGroupList();
                VisualStateGroup checked_unchecked_with_group = new VisualStateGroup() { Name = "CheckedStates" };
                VisualState checked_state = new VisualState() { Name = "Checked" };
                checked_state.Setters.Add(new Setter() { TargetName = "check", Property = Ellipse.OpacityProperty, Value = 1.0 });
                VisualState unchecked_state = new VisualState() { Name = "Unchecked" };
                unchecked_state.Setters.Add(new Setter() { TargetName = "check", Property = Ellipse.OpacityProperty, Value = 0.0 });
                checked_unchecked_with_group.States.Add(checked_state);
                checked_unchecked_with_group.States.Add(unchecked_state);
                checked_unchecked.Add(checked_unchecked_with_group);
                checkbox.SetValue(VisualStateManager.VisualStateGroupsProperty, checked_unchecked);
                var background = new Grid() { WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
                background.Children.Add(new Ellipse() { Stroke = new BrushTypeConverter().ConvertFromInvariantString("Black") as Brush, Fill = new BrushTypeConverter().ConvertFromInvariantString("White") as Brush, WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center });
                // The fill is read from the application's resource dictionary under
                // "branelin_green". The as-cast leaves Fill null if that resource is not a Brush.
                // StyleId only tags the element; the setters look it up through the name scope.
                var check = new Ellipse() { Fill = Resources["branelin_green"] as Brush, WidthRequest = 22, HeightRequest = 22, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, StyleId = "check" };
                ((INameScope)nameScope).RegisterName("check", check);
                background.Children.Add(check);
                var checkbox_circle_with_padding = new Grid();
                checkbox_circle_with_padding.Children.Add(background);
                // The left margin of 40 pushes the presented content past the 30-wide circle grid,
                // which sits at the start of the same cell, leaving a 10-unit gap.
                checkbox_circle_with_padding.Children.Add(new ContentPresenter() { Margin = new Thickness(40d, 0d, 20d, 0d), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center });
                checkbox.SetValue(Frame.ContentProperty, checkbox_circle_with_padding);
                return checkbox;
            });
        }
    }
}
