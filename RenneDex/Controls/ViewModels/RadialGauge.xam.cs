/*
 * Names the kinds of SVG source, with SvgFile an alias of SvgImage.
 */
namespace RenneDex.Controls.ViewModels
{
    public enum SvgDataType { SvgImage, SvgPath, SvgFile = SvgImage }
}
