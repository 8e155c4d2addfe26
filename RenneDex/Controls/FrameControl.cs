/*
 * The app's bordered frame: a Frame whose border is BorderWidth thick (AndroidBorderWidth on
 * Android when set) in the frame's BorderColor.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class FrameControl : Frame
    {
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(FrameControl), 1d);
        public static readonly BindableProperty AndroidBorderWidthProperty =
            BindableProperty.Create(nameof(AndroidBorderWidth), typeof(double), typeof(FrameControl), -1d);

        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double AndroidBorderWidth { get => (double)GetValue(AndroidBorderWidthProperty); set => SetValue(AndroidBorderWidthProperty, value); }

        /// <summary>
        /// The border width for the running platform.
        /// </summary>
        public double EffectiveBorderWidth =>
            Device.RuntimePlatform == Device.Android && AndroidBorderWidth >= 0 ? AndroidBorderWidth : BorderWidth;
    }
}
