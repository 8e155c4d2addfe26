/*
 * Names the format of a feature highlight image: none, SVG or PNG. None is 0 and so is the
 * default.
 */
using Newtonsoft.Json;

namespace RenneDex.DataAccess.Models.FeatureHighlight
{
    public enum ImageType
    {
        None = 0,
        Svg = 1,
        Png = 2,
    }
}
