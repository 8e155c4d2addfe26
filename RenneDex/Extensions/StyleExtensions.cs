/*
 * Returns the resource stored under the key when it is a Style; it returns null if the key is
 * missing or the resource is another type.
 */
using Xamarin.Forms;

namespace RenneDex.Extensions
{
    public static class StyleExtensions
    {
        public static Style GetStyle(this ResourceDictionary resourceDictionary, string resourceKey)
        {
            if (resourceDictionary.TryGetValue(resourceKey, out var resource) && resource is Style style)
            {
                return style;
            }

            return null;
        }
    }
}
