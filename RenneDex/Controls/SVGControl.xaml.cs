/*
 * Hosts a Skia canvas whose drawing belongs to a view model resolved from the container. The
 * control passes SVG content, circle layers, colors and animation frame commands to that view
 * model, then asks the canvas to redraw. SVG content arrives through the SVGImage binding as raw
 * text, through SvgImageSource loaded asynchronously by SVGServices, or through SetSVG directly,
 * and all three paths go through SetSVG. Touch completions go to TappedCommand when one is set and
 * to OnTappedEvent otherwise. The view model's paint notification is relayed to OnSurfacePainted.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Effects;
using Microsoft.Extensions.Caching.Memory;
using RenneDex.Controls.ViewModels;
using RenneDex.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SVGControl : ContentView
    {
        #region Fields
        /// <summary>
        /// Resolved once in the constructor and may be null; the constructor, ImageChanged and
        /// CanvasSize check for that, while the other members use it directly and so need it
        /// resolved.
        /// </summary>
        private readonly SVGControlViewModel viewModel;
        
        public static readonly BindableProperty SVGImageProperty = BindableProperty.Create(nameof(SVGImage), typeof(string), typeof(SVGControl), null, BindingMode.OneWay, propertyChanged: ImageChanged);
        public string SVGImage
        {
            get => GetValue(SVGImageProperty) as string;
            set => SetValue(SVGImageProperty, value);
        }

        /// <summary>
        /// Applies only a non-empty string, so clearing SVGImage leaves the current drawing in
        /// place; the text goes in Item2 with no list, drawn in black with adulterated false.
        /// </summary>
        private static void ImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SVGControl control && control.viewModel != null && newValue is string res && !string.IsNullOrEmpty(res))
            {
                control.SetSVG(new Tuple<List<string>, string>(null, res), SvgDataType.SvgImage, Color.Black, false);
            }
        }

        /// <summary>
        /// A change starts an asynchronous load in SourceChanged, so setting the property returns
        /// before the drawing updates.
        /// </summary>
        public static readonly BindableProperty SVGImageSourceProperty = BindableProperty.Create(nameof(SvgImageSource), typeof(string), typeof(SVGControl), null, BindingMode.OneWay, propertyChanged: SourceChanged);
        public string SvgImageSource
        {
            get => (string)GetValue(SVGImageSourceProperty);
            set => SetValue(SVGImageSourceProperty, value);
        }

        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(SVGControl));
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(SVGControl));
        public object TappedCommandParameter
        {
            get => GetValue(TappedCommandParameterProperty);
            set => SetValue(TappedCommandParameterProperty, value);
        }

        /// <summary>
        /// Holds the one handler added by AssignOnTappedHandler, so it can be replaced or removed
        /// without touching other subscribers.
        /// </summary>
        private EventHandler<TouchCompletedEventArgs> currentTappedEventHandler;
        #endregion

        #region Events
        public event EventHandler<TouchCompletedEventArgs> OnTappedEvent;
        public event EventHandler<TouchInteractionStatusChangedEventArgs> OnTapStatusEvent;
        #endregion

        public bool IsReversed { get; set; }
        public Action OnSurfacePainted;

        /// <summary>
        /// Falls back to an empty rectangle when no view model was resolved.
        /// </summary>
        public SKRect CanvasSize => viewModel?.CanvasSize ?? default(SKRect);

        public SVGControl()
        {
            this.InitializeComponent();

            viewModel = AutoFacResolver.Resolve<SVGControlViewModel>();

            if (viewModel != null)
            {
                viewModel.TheCanvas = theCanvas;
                // The view model's paint notification reaches OnSurfacePainted subscribers through
                // SurfacePainted.
                viewModel.OnSurfacePainted += SurfacePainted;
            }
        }

        private void SurfacePainted()
        {
            OnSurfacePainted?.Invoke();
        }

        public void SetSVG(Tuple<List<string>, string> tuple, SvgDataType dataType, Color colorToUse, bool adulterated = true)
        {
            if (tuple == null)
            {
                return;
            }

            // first is true when there is no usable list (null, empty, or a null first entry);
            // second is true when the string is null or empty.
            var first = tuple.Item1 == null || tuple.Item1.Count == 0 || tuple.Item1[0] == null;
            var second = string.IsNullOrEmpty(tuple.Item2);

            // Both missing means there is nothing to draw. Example: (null, "") returns here, while
            // (null, "abc") and (["x"], null) both go on to the view model.
            if (first && second)
            {
                return;
            }

            viewModel.SetSvg(tuple, dataType, colorToUse, adulterated);
            InvalidateSurface();
        }

        private static async void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SVGControl control && newValue is string source)
            {
                var readValue = await SVGServices.LoadFromResourceAsync(source);

                // The loaded text is passed both as the single list entry and as the string, drawn
                // in white with adulterated left at its default of true.
                control.SetSVG(new Tuple<List<string>, string>(new List<string>() { readValue }, readValue), SvgDataType.SvgImage, Color.White);
            }
        }

        public void AddCircleWithText(Layer layer)
        {
            viewModel.AddLayer(layer);
            InvalidateSurface();
        }

        public void RemoveCircleWithText(string layerId)
        {
            viewModel.RemoveLayer(layerId);
            InvalidateSurface();
        }

        public void SetSkiaTouch(EventHandler<SKTouchEventArgs> eventHandler) => viewModel.SetSkiaTouch(eventHandler);

        public void RemoveSkiaTouch(EventHandler<SKTouchEventArgs> eventHandler) => viewModel.RemoveSkiaTouch(eventHandler);

        public void ClearTouchActions(bool disableAll = false)
        {
            // Drops every OnTappedEvent subscriber, including the one AssignOnTappedHandler added;
            // currentTappedEventHandler still refers to it, so the next Assign or Remove
            // unsubscribes nothing.
            OnTappedEvent = null;

            if (disableAll)
            {
                // Unhooks TouchEffect_OnCompleted from each TouchEffect on the canvas and then on
                // MainGrid, then removes all of their effects, touch effects or not.
                foreach (var touchEffect in theCanvas.Effects)
                {
                    if (touchEffect is TouchEffect touch)
                    {
                        touch.Completed -= TouchEffect_OnCompleted;
                    }
                }
                theCanvas.Effects.Clear();

                foreach (var touchEffect in MainGrid.Effects)
                {
                    if (touchEffect is TouchEffect touch)
                    {
                        touch.Completed -= TouchEffect_OnCompleted;
                    }
                }

                MainGrid.Effects.Clear();
            }
        }

        public void AssignOnTappedHandler(EventHandler<TouchCompletedEventArgs> handler)
        {
            // Removes only the handler from the previous call; handlers added to OnTappedEvent
            // directly stay subscribed.
            if (currentTappedEventHandler != null)
            {
                OnTappedEvent -= currentTappedEventHandler;
            }

            currentTappedEventHandler = handler;

            OnTappedEvent += handler;
        }

        public void RemoveOnTappedHandler()
        {
            if (currentTappedEventHandler != null)
            {
                OnTappedEvent -= currentTappedEventHandler;
                currentTappedEventHandler = null;
            }
        }

        internal void InvalidateSurface()
        {
            // Marshalled to the main thread, so callers on any thread can request a redraw, such
            // as SetSVG running after the await in SourceChanged.
            Device.BeginInvokeOnMainThread(() =>
            {
                theCanvas.InvalidateSurface();
            });
        }

        internal int GetCurrentFrame()
        {
            return viewModel.GetCurrentFrame();
        }

        internal string ExportCurrentFrame()
        {
            return viewModel.ExportCurrentFrame();
        }

        internal void SetCurrentFrame(double newValue)
        {
            viewModel.SetCurrentFrame(newValue);
        }

        internal void PlayAnimation()
        {
            viewModel.PlayAnimation();
        }

        internal void LoopAnimation()
        {
            viewModel.LoopAnimation();
        }

        internal void StopLoopAnimation()
        {
            viewModel.StopLoopAnimation();
        }

        internal void FirstFrame()
        {
            viewModel.FirstFrame();
        }

        internal void PreviousFrame()
        {
            viewModel.PreviousFrame();
        }

        internal void NextFrame()
        {
            viewModel.NextFrame();
        }

        internal void LastFrame()
        {
            viewModel.LastFrame();
        }

        internal int GetTotalFrames()
        {
            return viewModel.GetFrameCount();
        }

        internal void StopAnimation()
        {
            viewModel.StopAnimation();
        }

        internal void SetColor(Color colorToUse)
        {
            viewModel.SetColor(colorToUse);
        }

        private void TouchEffect_OnCompleted(object sender, TouchCompletedEventArgs args)
        {
            // With no TappedCommand the tap raises OnTappedEvent; with one set, only the command
            // is considered and OnTappedEvent subscribers are not called.
            if (this.TappedCommand == null)
            {
                OnTappedEvent?.Invoke(sender, args);
                return;
            }

            // A command whose CanExecute returns false for TappedCommandParameter drops the tap.
            if (this.TappedCommand.CanExecute(this.TappedCommandParameter))
            {
                this.TappedCommand.Execute(this.TappedCommandParameter);
            }
        }

        private void TouchEffect_OnInteractionStatusChanged(object sender, TouchInteractionStatusChangedEventArgs args)
        {
            OnTapStatusEvent?.Invoke(sender, args);
        }
    }
}
