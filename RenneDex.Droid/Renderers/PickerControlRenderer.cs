/*
 * Gives each PickerControl on Android a custom look: when the renderer attaches to a new element,
 * it tints the native control's background with a fixed hex color and puts a down-arrow mipmap
 * drawable in the control's end slot.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content.Res;

[assembly: ExportRenderer(typeof(RenneDex.Controls.PickerControl), typeof(RenneDex.Droid.Renderers.PickerControlRenderer))]

namespace RenneDex.Droid.Renderers
{
    public class PickerControlRenderer : PickerRenderer
    {
        public PickerControlRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Styling runs only when both a native control and a new element exist, so a detach
            // (NewElement null) leaves the control untouched.
            if (this.Control != null && e != null && e.NewElement != null)
            {
                this.Control.BackgroundTintList = ColorStateList.ValueOf(
                    Color.FromHex("#0C6A69").ToAndroid());
                var leftDrawable = this.Context.GetDrawable(Resource.Mipmap.down_arrow_24_idle_15_7_dp);
                leftDrawable.SetBounds(5, 5, 5, 5);
                this.Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, leftDrawable, null);
            }
        }
    }
}
