// Stand-in for SkiaSharp.Views.Forms: SKCanvasView (a Forms view that the app paints with SkiaSharp), its paint and
// touch event args, and Color.ToSKColor. The canvas paints for real, into an off-screen SkiaSharp surface of the
// view's laid-out size, each time it is invalidated or resized; with no touch screen, SendTouch is the touch.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited,
        WheelChanged
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }

        public bool InContact { get; }

        public bool Handled { get; set; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);

        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool IgnorePixelScaling
        {
            get => (bool)GetValue(IgnorePixelScalingProperty);
            set => SetValue(IgnorePixelScalingProperty, value);
        }

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        public SKSize CanvasSize { get; private set; }

        public void InvalidateSurface()
        {
            // The surface is sized from Width and Height rounded up, whatever IgnorePixelScaling
            // says; for example, 100.5 by 60 gives a 101 by 60 surface. The real view scales to
            // device pixels unless that property is set.
            var width = (int)Math.Ceiling(Width);
            var height = (int)Math.Ceiling(Height);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            CanvasSize = new SKSize(width, height);
            using (var surface = SKSurface.Create(info))
            {
                // Paints at once on the caller's thread, while the real view only schedules a
                // redraw with the platform.
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                OnTouch(e);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 40));
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
