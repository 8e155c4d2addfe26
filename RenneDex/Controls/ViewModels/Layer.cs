/*
 * Plain settable data for one drawn layer: an id, X and Y values, a circle radius, fill and text
 * colors, label text, a font size and a flag for text on the left.
 */
using SkiaSharp;

namespace RenneDex.Controls.ViewModels
{
    public class Layer
    {
        public string LayerId { get; set; }
        public float XPct { get; set; }
        public float YPct { get; set; }
        public float CircleRadiusPct { get; set; }
        public SKColor Color { get; set; }
        public SKColor TextColor { get; set; }
        public string Text { get; set; }
        public float TextFontSizePct { get; set; }
        public bool IsTextLeft { get; set; }
    }
}
