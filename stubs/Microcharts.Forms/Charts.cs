// Stand-in for Microcharts (ChartEntry, LineChart and its modes) and Microcharts.Forms.ChartView: a chart keeps its
// entries and draws them as a line chart on a SkiaSharp canvas; the view paints its chart whenever it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Microcharts
{
    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class ChartEntry
    {
        public ChartEntry(float? value) => Value = value;

        public float? Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public SKColor TextColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float LabelTextSize { get; set; } = 16;

        public float Margin { get; set; } = 20;

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public class LineChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;

        public LineMode LineMode { get; set; } = LineMode.Spline;

        public float PointSize { get; set; } = 14;

        public float LineSize { get; set; } = 3;

        public Orientation LabelOrientation { get; set; } = Orientation.Vertical;

        public Orientation ValueLabelOrientation { get; set; } = Orientation.Vertical;

        /// <summary>
        /// LabelOrientation and ValueLabelOrientation are ignored in this stub, so every label is
        /// drawn upright, unlike Microcharts, which turns labels set to Vertical.
        /// </summary>
        protected override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries?.Where(e => e.Value.HasValue).ToList() ?? new List<ChartEntry>();
            if (entries.Count == 0)
                return;
            var min = Math.Min(0, entries.Min(e => e.Value.Value));
            var max = Math.Max(min + 1, entries.Max(e => e.Value.Value));
            var top = Margin + LabelTextSize;
            var bottom = height - Margin - LabelTextSize;
            var step = (width - 2 * Margin) / Math.Max(1, entries.Count);
            var points = entries.Select((e, i) => new SKPoint(Margin + step * (i + 0.5f), bottom - (e.Value.Value - min) / (max - min) * (bottom - top))).ToList();

            using (var text = new SKPaint { TextSize = LabelTextSize, IsAntialias = true, TextAlign = SKTextAlign.Center })
            {
                for (var i = 0; i < entries.Count; i++)
                {
                    text.Color = entries[i].TextColor;
                    if (entries[i].Label != null)
                        canvas.DrawText(entries[i].Label, points[i].X, height - Margin, text);
                    if (entries[i].ValueLabel != null)
                        canvas.DrawText(entries[i].ValueLabel, points[i].X, points[i].Y - PointSize, text);
                }
            }

            if (LineMode != LineMode.None && points.Count > 1)
            {
                using (var path = new SKPath())
                using (var line = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = LineSize, IsAntialias = true, Color = entries[0].Color })
                {
                    path.MoveTo(points[0]);
                    for (var i = 1; i < points.Count; i++)
                    {
                        if (LineMode == LineMode.Spline)
                        {
                            var midX = (points[i - 1].X + points[i].X) / 2;
                            path.CubicTo(midX, points[i - 1].Y, midX, points[i].Y, points[i].X, points[i].Y);
                        }
                        else
                        {
                            path.LineTo(points[i]);
                        }
                    }
                    canvas.DrawPath(path, line);
                }
            }

            if (PointMode != PointMode.None)
            {
                using (var point = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true })
                {
                    for (var i = 0; i < points.Count; i++)
                    {
                        point.Color = entries[i].Color;
                        if (PointMode == PointMode.Circle)
                            canvas.DrawCircle(points[i], PointSize / 2, point);
                        else
                            canvas.DrawRect(points[i].X - PointSize / 2, points[i].Y - PointSize / 2, PointSize, PointSize, point);
                    }
                }
            }
        }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView),
                propertyChanged: (b, o, n) => ((ChartView)b).InvalidateSurface());

        public ChartView() => PaintSurface += (s, e) => Chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}
