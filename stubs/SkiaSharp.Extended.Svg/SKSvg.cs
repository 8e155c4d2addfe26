// Stand-in for SkiaSharp.Extended.Svg.SKSvg (not served here): loads an SVG into a SkiaSharp picture by handing it
// on to the served Svg.Skia, and gives the picture's canvas size.
using System.IO;
using SkiaSharp;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        public SKPicture Picture { get; private set; }

        public SKSize CanvasSize { get; private set; }

        public SKPicture Load(Stream stream)
        {
            var svg = new global::Svg.Skia.SKSvg();
            Picture = svg.Load(stream);
            CanvasSize = Picture == null ? SKSize.Empty : Picture.CullRect.Size;
            return Picture;
        }
    }
}
