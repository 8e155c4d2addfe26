// Stand-in for Xamarin.CommunityToolkit.Extensions: the ImageResource markup extension (an embedded image by
// its resource name, from the assembly of the XAML that names it).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions
{
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Id == null)
                return null;
            var root = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject;
            var assembly = root?.GetType().Assembly ?? Application.Current?.GetType().Assembly;
            return ImageSource.FromResource(Id, assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
