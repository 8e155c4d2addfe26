/*
 * Renders either one SVG document or a list of SVG path strings onto a SkiaSharp canvas, and
 * treats the list as animation frames. SetSvg stores the data and colour. TheCanvas must be
 * assigned before the frame and touch methods run, because they call into it. Each invalidation
 * raises PaintSurface, which parses the current entry and passes it to DrawPicture. _imageIndex is
 * the shared frame cursor, and a 50 ms thread-pool timer advances it, sending redraws to the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RenneDex.AppTracking;
using RenneDex.Strings;
using RenneDex.ViewModels;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace RenneDex.Controls.ViewModels
{
    public class SVGControlViewModel : ViewModel, IDisposable
    {
        readonly IDebugService _debugService;

        /// <summary>
        /// Drives frame playback; every method that starts it disposes the previous instance first,
        /// so at most one is held in this field.
        /// </summary>
        System.Threading.Timer _timer;

        SKCanvasView _theCanvas;
        public SKCanvasView TheCanvas
        {
            get => _theCanvas;
            set
            {
                if (_theCanvas != null) _theCanvas.PaintSurface -= PaintSurface;
                Set(ref _theCanvas, value);
                // Hooking PaintSurface here sends every InvalidateSurface call on the assigned
                // canvas back into this view model for drawing.
                _theCanvas.PaintSurface += PaintSurface;
            }
        }

        Color _colorToUse;

        public SKRect CanvasSize { get; set; }

        bool _loopAnimation;

        /// <summary>
        /// When true, path frames are flipped vertically and cropped by 600 units at top and
        /// bottom, and 1200 units are taken off the height when scaling.
        /// </summary>
        bool _adulterated = true;
        internal List<string> DataPaths = new List<string>();

        /// <summary>
        /// Index into DataPaths of the frame to draw; -1 means no frame is selected.
        /// </summary>
        int _imageIndex = -1;
        internal SvgDataType SvgDataType = SvgDataType.SvgPath;

        public Action OnSurfacePainted;

        EventHandler<SKTouchEventArgs> onSkiaTouch;
        /// <summary>
        /// Only the first handler is stored; later calls do nothing while one is set.
        /// </summary>
        public void SetSkiaTouch(EventHandler<SKTouchEventArgs> eventHandler)
        {
            if (onSkiaTouch == null)
            {
                _theCanvas.EnableTouchEvents = true;
                _theCanvas.Touch += TheCanvas_Touch;
                onSkiaTouch = eventHandler;
            }
        }
        /// <summary>
        /// Touch is switched off on the canvas in all cases, but onSkiaTouch becomes null only if
        /// the same handler that was stored is passed in.
        /// </summary>
        public void RemoveSkiaTouch(EventHandler<SKTouchEventArgs> eventHandler)
        {
            if (onSkiaTouch != null)
            {
                _theCanvas.EnableTouchEvents = false;
                _theCanvas.Touch -= TheCanvas_Touch;
                onSkiaTouch -= eventHandler;
            }
        }

        public SVGControlViewModel(IDebugService debugService)
        {
            _debugService = debugService;
        }

        /// <summary>
        /// The canvas is not touched here, and the cursor returns to -1 only when it lies past the
        /// new data, so the new data appears on the next paint.
        /// </summary>
        // Circles with a label drawn over the picture (the pain points of the body picker), by id.
        private readonly List<Layer> _layers = new List<Layer>();

        public void AddLayer(Layer layer)
        {
            RemoveLayer(layer.LayerId);
            _layers.Add(layer);
        }

        public void RemoveLayer(string layerId)
        {
            _layers.RemoveAll(l => l.LayerId == layerId);
        }

        public void SetSvg(Tuple<List<string>, string> tuple, SvgDataType dataType, Color colorToUse, bool adulterated = true)
        {
            if (tuple == null)
            {
                throw new ArgumentNullException(nameof(tuple), AppResources.SVGControl_NullTuple);
            }

            SvgDataType = dataType;
            switch (SvgDataType)
            {
                case SvgDataType.SvgFile:
                    // A new one-entry list is made, so a list adopted by an earlier SvgPath call
                    // is left as it is.
                    DataPaths = new List<string> { tuple.Item2 };
                    break;
                case SvgDataType.SvgPath:
                    // The list reference is adopted, not copied, so later changes the caller makes
                    // to Item1 show up in the frames.
                    DataPaths = tuple.Item1;
                    break;
            }

            if (_imageIndex >= (DataPaths?.Count ?? 0)) _imageIndex = -1;

            _colorToUse = colorToUse;
            _adulterated = adulterated;
        }

        internal int GetCurrentFrame()
        {
            return _imageIndex;
        }

        /// <summary>
        /// Falls back to the first entry when no frame is selected, and returns an empty string
        /// when the list is empty.
        /// </summary>
        internal string ExportCurrentFrame()
        {
            if(DataPaths.Count > 0)
            {
                if (_imageIndex >= 0)
                {
                    return DataPaths[_imageIndex];
                }
                else
                {
                    return DataPaths[0];
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the highest valid index, not the count: ten frames give 9, and an empty list
        /// gives -1.
        /// </summary>
        internal int GetFrameCount()
        {
            return DataPaths.Count - 1;
        }

        internal void PlayAnimation()
        {
            if (_timer != null) _timer.Dispose();
            // A due time of 0 fires the first tick at once, then one every 50 ms, about 20 frames
            // per second.
            _timer = new System.Threading.Timer(OnTimerTick, null, 0, 50);
        }

        internal void LoopAnimation()
        {
            // The flag is set before restarting so that ticks wrap to the start instead of
            // stopping at the end.
            _loopAnimation = true;
            StopAnimation();
            FirstFrame();
            PlayAnimation();
        }

        internal void StopLoopAnimation()
        {
            _loopAnimation = false;
            StopAnimation();
        }

        internal void SetCurrentFrame(double newValue)
        {
            // The value is truncated, so 3.7 selects frame 3; values at or past the count are
            // ignored.
            if (newValue < DataPaths.Count)
            {
                _imageIndex = (int)newValue;
                TheCanvas.InvalidateSurface();
            }
        }

        internal void FirstFrame()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            // With one entry or none, the cursor is left unchanged.
            if (DataPaths.Count > 1)
            {
                _imageIndex = 0;
                TheCanvas.InvalidateSurface();
            }
        }

        public void PreviousFrame()
        {
            // Stepping back from -1 wraps to the last frame; with three frames the cursor goes -1,
            // 2, 1, 0, then back to -1 without a redraw.
            if(_imageIndex == -1)
            {
                _imageIndex = DataPaths.Count - 1;
            }
            else
            {
                _imageIndex--;
            }
            
            if(_imageIndex < 0)
            {
                _imageIndex = -1;
                return;
            }

            TheCanvas.InvalidateSurface();
        }

        internal void SetColor(Color colorToUse)
        {
            _colorToUse = colorToUse;
        }

        public void NextFrame()
        {
            _imageIndex++;
            if (_imageIndex >= DataPaths.Count)
            {
                // Stepping past the end returns to the unselected state and skips the redraw.
                _imageIndex = -1;
                return;
            }

            TheCanvas.InvalidateSurface();
        }

        internal void LastFrame()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            // With an empty list this sets the cursor to -1.
            _imageIndex = DataPaths.Count - 1;
            TheCanvas.InvalidateSurface();
        }

        public void StopAnimation()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private SKImageInfo _info;
        private SKSurface _surface;
        private SKCanvas _canvas;

        public void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null || DataPaths == null) return;

            bool success = true;

            _info = e.Info;
            _surface = e.Surface;
            _canvas = _surface.Canvas;

            // Draws when a frame is selected, or when the data is one SVG document or a one-entry
            // path list. Otherwise a multi-frame path list with no frame selected starts playback
            // from this paint pass.
            if (_imageIndex >= 0 || (SvgDataType == SvgDataType.SvgFile || (SvgDataType == SvgDataType.SvgPath && DataPaths.Count == 1)))
            {
                SKPath imagePath = null;
                SKSvg svg = null;

                try
                {
                    switch (SvgDataType)
                    {
                        case SvgDataType.SvgFile:
                            // Text beginning with an XML declaration or an svg tag is encoded as
                            // UTF-8 markup, and anything else is decoded as Base64. A Substring
                            // call on an entry shorter than six characters throws, and the catch
                            // below handles it.
                            byte[] byteArray;

                            //Raw SVG data here
                            if (DataPaths[0].Substring(0, 6).Equals("<?xml ", StringComparison.OrdinalIgnoreCase) || DataPaths[0].Substring(0, 5).Equals("<svg ", StringComparison.OrdinalIgnoreCase))
                            {
                                byteArray = System.Text.Encoding.UTF8.GetBytes(DataPaths[0]);
                            }
                            else //Base64 encoded SVG data
                            {
                                byteArray = Convert.FromBase64String(DataPaths[0]);
                            }

                            var ms = new System.IO.MemoryStream(byteArray);
                            svg = new SKSvg();
                            svg.Load(ms);
                            ms.Dispose();
                            break;
                        case SvgDataType.SvgPath:
                            // Indexes 0 and -1 both parse the first entry.
                            imagePath = SKPath.ParseSvgPathData(_imageIndex > 0 ? DataPaths[_imageIndex] : DataPaths[0]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A parse or load failure is reported and skips drawing for this pass only.
                    success = false;
                    _debugService.TrackError(ex); //Probably an Xml error
                }

                if (success)
                {
                    DrawPicture(new Tuple<SKPath, SKSvg>(imagePath, svg));
                }
            }
            else
            {
                //Start a timer to go through all the images
                if (_timer != null) _timer.Dispose();
                _timer = new System.Threading.Timer(OnTimerTick, null, 0, 50);
            }

            // Raised after every pass, including failed ones and ones that only start the timer.
            OnSurfacePainted?.Invoke();
        }

        /// <summary>
        /// Clears the canvas and fits the content, centred, into the available area at the largest
        /// uniform scale that fits both axes.
        /// </summary>
        void DrawPicture(Tuple<SKPath, SKSvg> tuple)
        {
            SKPath imagePath = tuple.Item1;
            SKSvg svg = tuple.Item2;

            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = _colorToUse.ToSKColor(),
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };

            _canvas.Clear();

            if (SvgDataType == SvgDataType.SvgPath)
            {
                imagePath.GetBounds(out SKRect bounds);

                _canvas.GetDeviceClipBounds(out SKRectI clip);

                _canvas.Translate(clip.MidX, clip.MidY);

                float scaleX = (float)clip.Width / bounds.Width;
                // For example, a 400x300 clip and adulterated path bounds of 1000x2400 give scaleX
                // 0.4 and scaleY 300/1200 = 0.25, so the path is drawn at 0.25.
                float scaleY = (float)clip.Height / (bounds.Height - (_adulterated ? 1200: 0));

                float min = Math.Min(scaleX, scaleY);

                if (_adulterated) //Roving associations images
                {
                    //reverse transform
                    _canvas.Scale(min);
                    // The steps run in order: centre on the clip, scale, then move the path's
                    // midpoint to the origin.
                    _canvas.Translate(-bounds.MidX, -bounds.MidY);
                    // Flips the path vertically about its own centre before the 600-unit crop on
                    // each side.
                    _canvas.Scale(1.0f, -1.0f, bounds.MidX, bounds.MidY);

                    _canvas.ClipRect(new SKRect(bounds.Left, bounds.Top + 600, bounds.Right, bounds.Bottom - 600));
                }
                else //Unadulterated
                {
                    _canvas.Scale(min);
                    _canvas.Translate(-bounds.MidX, -bounds.MidY);
                }

                _canvas.DrawPath(imagePath, paint);
            }
            else if (SvgDataType == SvgDataType.SvgFile)
            {
                // For example, a 600x400 surface and a 300x100 SVG canvas give scales of 2 and 4,
                // so the picture is drawn at 2, as 600x200, centred.
                float screenScaleX = _info.Width / svg.CanvasSize.Width;
                float screenScaleY = _info.Height / svg.CanvasSize.Height;
                float min = Math.Min(screenScaleX, screenScaleY);

                _canvas.Translate(_info.Width / 2f, _info.Height / 2f);
                _canvas.Scale(min);
                _canvas.Translate(-svg.CanvasSize.Width / 2f, -svg.CanvasSize.Height / 2f);
                _canvas.DrawPicture(svg.Picture, paint);

                // Updated only for SVG files, after drawing, from the device clip bounds.
                CanvasSize = (SKRect)_canvas.DeviceClipBounds;
            }
            paint.Dispose();
            DrawLayers();
        }

        /// <summary>
        /// Each layer's position, radius and text size are fractions of the canvas width and
        /// height; the text stands to the left or the right of its circle.
        /// </summary>
        void DrawLayers()
        {
            if (_layers.Count == 0)
            {
                return;
            }

            _canvas.ResetMatrix();
            float width = _info.Width;
            float height = _info.Height;
            foreach (var layer in _layers)
            {
                float x = layer.XPct * width;
                float y = layer.YPct * height;
                float radius = layer.CircleRadiusPct * width;
                using (var circlePaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = layer.Color })
                {
                    _canvas.DrawCircle(x, y, radius, circlePaint);
                }

                if (string.IsNullOrEmpty(layer.Text))
                {
                    continue;
                }

                using (var textPaint = new SKPaint { IsAntialias = true, Color = layer.TextColor, TextSize = layer.TextFontSizePct * width })
                {
                    float textWidth = textPaint.MeasureText(layer.Text);
                    float textX = layer.IsTextLeft ? x - radius * 1.5f - textWidth : x + radius * 1.5f;
                    _canvas.DrawText(layer.Text, textX, y + textPaint.TextSize / 3, textPaint);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and sends the cursor change and the redraw to the main
        /// thread. When looping, the wrap to 0 schedules no redraw on that tick, so the
        /// next redraw shows frame 1.
        /// </summary>
        void OnTimerTick(object state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A tick queued before the timer was stopped or disposed changes nothing.
                if (_timer == null) return;

                _imageIndex++;

                if (_imageIndex >= DataPaths.Count)
                {
                    if (_loopAnimation)
                    {
                        _imageIndex = 0;
                    }
                    else
                    {
                        // Without looping, playback ends unselected and the timer stops itself, with
                        // no final redraw.
                        _imageIndex = -1;

                        _timer.Dispose();
                        _timer = null;
                    }
                }
                else
                {
                    TheCanvas.InvalidateSurface();
                }
            });
        }

        private void TheCanvas_Touch(object sender, SKTouchEventArgs e)
        {
            // Passes the canvas touch on to the handler stored by SetSkiaTouch.
            onSkiaTouch?.Invoke(sender, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the timer, detaches from the canvas view, and drops the references to the
        /// canvas and surface saved from the last paint event, which the view owns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (_theCanvas != null) _theCanvas.PaintSurface -= PaintSurface;

                if (_canvas != null)
                {
                    _canvas = null;
                }

                if (_surface != null)
                {
                    _surface = null;
                }
            }
        }
    }
}
