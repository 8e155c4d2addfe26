/*
 * Draws a gradient arc, with optional text, on a SkiaSharp canvas inside a Xamarin.Forms view.
 * DrawGauge stores the paint, angles, text, cancellation token and acknowledgement semaphore, then
 * invalidates the canvas. The canvas later raises PaintSurface, which reads that shared state to
 * draw. Once the token is cancelled, the next paint pass releases the semaphore instead of
 * drawing. Painting exceptions are caught and sent to the debug service with the cached user's id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressCircle : ContentView, IDisposable
    {
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;

        /// <summary>
        /// Until DrawGauge replaces it, this is a default token that is never cancelled, so an
        /// early paint pass stops at the null-paint check.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// A paint pass that sees cancellation releases this once, so several passes can release it
        /// more than once.
        /// </summary>
        private SemaphoreSlim _cancelAck;
        private SKPaint _gaugePaint;
        private float _startAngle;
        private float _sweepAngle;
        private SKPaint _textPaint;
        private string _text = "";

        public ProgressCircle()
        {
            _dataCache = AutoFacResolver.Resolve<IDataCache>();
            _debugService = AutoFacResolver.Resolve<IDebugService>();

            InitializeComponent();
            ProgressCircleCanvas.PaintSurface += PaintSurface;
            // With this set, coordinates are in device-independent units, so the fixed 25-unit
            // insets below do not scale with pixel density.
            ProgressCircleCanvas.IgnorePixelScaling = true;
        }

        private void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                // Since this is executed on the UI thread, if the UI thread is blocked, the cancellation flag can still
                // be flipped while this method is still executing. To avoid this, we first check for cancellation
                // before we process the paint surface and if we are cancelled, release the cancel acknowledgement
                // semaphore so that CancelAndWait() will unblock.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _cancelAck?.Release();
                    return;
                }

                // This happens sometimes if the app goes into the background while the paint surface method is called.
                if (_gaugePaint == null)
                    return;

                // With 400 by 400 clip bounds, MidX and MidY are both 200, so both centres are
                // 100. The rectangle then runs from 25,25 to 175,175, a square whose side is twice
                // centerY minus 50.
                float centerX = e.Surface.Canvas.LocalClipBounds.MidX / 2;
                float centerY = e.Surface.Canvas.LocalClipBounds.MidY / 2;

                float left = centerX - centerY + 25;
                float top = 25;
                float right = centerX + centerY - 25;
                float bottom = centerY + centerY - 25;

                SKRect gaugeArcRectangle = new SKRect(left, top, right, bottom);
                SKPath path = new SKPath();

                e.Surface.Canvas.Clear();
                e.Surface.Canvas.Translate(centerX, centerY);

                // Create the gradient.
                var linearGradient = SKShader.CreateLinearGradient(
                    new SKPoint(gaugeArcRectangle.Left, gaugeArcRectangle.Top),
                    new SKPoint(gaugeArcRectangle.Right, gaugeArcRectangle.Bottom),
                    new[]
                    {
                        SKColor.Parse("F8EBF0"),
                        SKColor.Parse("E2ABC2"),
                        SKColor.Parse("9C2B5A"),
                    },
                    new[]
                    {
                        0.14f,
                        0.25f,
                        0.88f
                    },
                    SKShaderTileMode.Repeat);

                // Setting the shader changes the caller's own paint object, and this control never
                // disposes either paint.
                _gaugePaint.Shader = linearGradient;

                // This check repeats because the token can be cancelled while this pass runs, but
                // unlike the first check it does not release the semaphore.
                if (!_cancellationToken.IsCancellationRequested)
                {
                    path.AddArc(gaugeArcRectangle, _startAngle, _sweepAngle);
                    e.Surface.Canvas.DrawPath(path, _gaugePaint);
                }
                if (!_cancellationToken.IsCancellationRequested && !string.IsNullOrEmpty(_text))
                {
                    // The baseline is lowered by the text size's share of the canvas height, times
                    // centerY. For example, size 20 on height 400 with centerY 100 gives 100 + 20
                    // / 400 * 100 = 105.
                    float y = centerY + _textPaint.TextSize / e.Surface.Canvas.LocalClipBounds.Height * centerY;
                    e.Surface.Canvas.DrawText(_text, centerX, y, _textPaint);
                }

                path.Dispose();
            }
            catch (Exception exception)
            {
                // When Me is null, the id is sent as null.
                _debugService.TrackError(exception, new Dictionary<string, string> { { "USERID", _dataCache.Me?.Id } });
            }
        }

        /// <summary>
        /// Replaces all drawing state and only requests a repaint, so drawing happens later in
        /// PaintSurface. A non-empty text needs a non-null textPaint, or painting throws and only
        /// the error is reported.
        /// </summary>
        public void DrawGauge(SKPaint paint, float startAngle, float sweepAngle, CancellationToken cancellationToken, SemaphoreSlim cancelAck, SKPaint textPaint = null, string text = "")
        {
            _cancellationToken = cancellationToken;
            _cancelAck = cancelAck;
            _gaugePaint = paint;
            _startAngle = startAngle;
            _sweepAngle = sweepAngle;

            _textPaint = textPaint;
            _text = text;

            ProgressCircleCanvas.InvalidateSurface();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only detaches the paint handler, so the paints and semaphore stay with the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ProgressCircleCanvas.PaintSurface -= PaintSurface;
            }
        }
    }
}
