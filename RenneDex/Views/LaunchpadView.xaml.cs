/*
 * Binds the page to the given view model and paints three SkiaSharp canvases as rounded rectangles
 * filled with a slanted linear gradient. The constructor hooks each canvas's PaintSurface event.
 * One handler paints a two-color pink gradient, and a second handler, shared by two canvases,
 * paints a four-color green one. Both handlers get their gradient endpoints from a fixed
 * 8.65-degree angle through the two helpers at the bottom, which work in fractions of the canvas
 * size.
 */
using System;
using RenneDex.ViewModels;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Math;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaunchpadView : ContentPage
    {
        public readonly LaunchpadViewModel ViewModel;

        public LaunchpadView(LaunchpadViewModel viewModel)
        {
            // The binding context is set before InitializeComponent so the XAML bindings created
            // there resolve against the view model at once.
            BindingContext = ViewModel = viewModel;
            this.InitializeComponent();

            BalanceGradientSkCanvasView.PaintSurface += BalanceGradientSkCanvasView_OnPaintSurface;
            BladderGradientSkCanvasView.PaintSurface += BladderGradientSkCanvasView_OnPaintSurface;
            // The locked canvas reuses the bladder handler, so it paints the same four-color
            // gradient.
            BladderLockedGradientSkCanvasView.PaintSurface += BladderGradientSkCanvasView_OnPaintSurface;
        }

        private void BalanceGradientSkCanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Info gives the surface size in pixels, so the corner radius of 15 below is also in
            // pixels.
            var width = args.Info.Width;
            var height = args.Info.Height;
            // Clearing first keeps the previous frame from showing through the rounded corners on
            // a repaint.
            args.Surface.Canvas.Clear();
    
            using (var paint = new SkiaSharp.SKPaint())
            {
                // Define the rounded rectangle.
                var rect = new SkiaSharp.SKRoundRect(new SkiaSharp.SKRect(0, 0, width, height), 15);
        
                float theta1 = 8.65f; // In degrees
                float widthAdjustment = CalculateWidthAdjustment(theta1);
                // At 8.65 degrees, widthAdjustment is about 0.569 and tangentOffset about 0.076.
                // The gradient then runs from (-0.069w, 0.424h) to (1.069w, 0.576h), just past
                // both sides and tilting down to the right.
                float tangentOffset = CalculateTangentOffset(theta1);
        
                // Create the gradient shader.
                paint.Shader = SkiaSharp.SKShader.CreateLinearGradient(
                    new SkiaSharp.SKPoint(width * (0.5f - widthAdjustment), height * (0.5f - tangentOffset)), // Adjusted start point
                    new SkiaSharp.SKPoint(width * (0.5f + widthAdjustment), height * (0.5f + tangentOffset)), // Adjusted end point
                    new[]
                    {
                        SkiaSharp.SKColor.Parse("#E2ABC2"),
                        SkiaSharp.SKColor.Parse("#B8336A")
                    },
                    new float[] { 0.5487f, 1.0429f },
                    SkiaSharp.SKShaderTileMode.Clamp
                );
        
                // Draw the rounded rectangle.
                args.Surface.Canvas.DrawRoundRect(rect, paint);
            }

            
        }
   
        private void BladderGradientSkCanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var width = args.Info.Width;
            var height = args.Info.Height;
            args.Surface.Canvas.Clear();
    
            using (var paint = new SkiaSharp.SKPaint())
            {
                // Define the rounded rectangle.
                var rect = new SkiaSharp.SKRoundRect(new SkiaSharp.SKRect(0, 0, width, height), 15);
        
                // Same angle and endpoints as the balance handler; only the colors and stops
                // differ.
                float theta1 = 8.65f; // In degrees
                float widthAdjustment = CalculateWidthAdjustment(theta1);
                float tangentOffset = CalculateTangentOffset(theta1);
        
                // Create the gradient shader.
                paint.Shader = SkiaSharp.SKShader.CreateLinearGradient(
                    new SkiaSharp.SKPoint(width * (0.5f - widthAdjustment), height * (0.5f - tangentOffset)), // Adjusted start point
                    new SkiaSharp.SKPoint(width * (0.5f + widthAdjustment), height * (0.5f + tangentOffset)), // Adjusted end point
                    new[]
                    {
                        SkiaSharp.SKColor.Parse("#F4FAF2"),
                        SkiaSharp.SKColor.Parse("#E0E3BB"),
                        SkiaSharp.SKColor.Parse("#678F54"),
                        SkiaSharp.SKColor.Parse("#052F1F"),
                    },
                    new float[] { 0.0782f, 0.3359f, 0.7037f, 1.0429f },
                    SkiaSharp.SKShaderTileMode.Clamp
                );
        
                // Draw the rounded rectangle.
                args.Surface.Canvas.DrawRoundRect(rect, paint);
            }

            
        }
        
        private float CalculateTangentOffset(float theta1)
        {
            // 0.5 is half the normalized width, so the result is the rise, as a fraction of
            // height, of a line at theta running from the center to the side. For example,
            // tan(8.65°) ≈ 0.152 gives 0.076.
            const float length = 0.5f;
            double thetaInRadians = theta1 * (PI / 180); // Convert theta to radians
            float offset = length * (float)Tan(thetaInRadians);
            return offset;
        }

        private  static float CalculateWidthAdjustment(float theta1)
        {
            // This is √2/2, the distance from the center of a unit square to a corner. Multiplying
            // by cos(45° − theta) projects that corner vector onto a direction theta degrees above
            // horizontal, for example 0.7071 × cos(36.35°) ≈ 0.569.
            const float halfDiagonal = 0.70710677f;
            float widthAdjustment = (float)Cos((45.0f - theta1) * (PI / 180)) * halfDiagonal;
            return widthAdjustment;
        }
    }
}
