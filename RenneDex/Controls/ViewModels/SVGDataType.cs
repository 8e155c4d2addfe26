/*
 * Two-value enum that tells SVGImage data apart from SVGPath data.
 */
using System.Xml.Serialization;
using SkiaSharp;
using Xamarin.Forms;

namespace RenneDex.Controls.ViewModels
{
    public enum SVGDataType
    {
        SVGImage,
        SVGPath
    }
}
