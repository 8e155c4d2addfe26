/*
 * A content view kept square: its height is always its width.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class SquareContentView : ContentView
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            // WidthRequest defaults to -1, so an unset request falls back to the measured width;
            // request and minimum are both that side squared.
            var side = WidthRequest >= 0 ? WidthRequest : size.Request.Width;
            return new SizeRequest(new Size(side, side), new Size(side, side));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Setting HeightRequest starts another layout pass, and the inequality check stops the
            // repeats once they match. Example: 320 by 200 becomes HeightRequest 320.
            if (width > 0 && HeightRequest != width)
                HeightRequest = width;
        }
    }
}
