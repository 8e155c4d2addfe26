// Stand-in for Forms9Patch.Button, Forms9Patch.Image and ElementShape: a Forms button that also keeps its outline
// shape and a background image named by its embedded resource id.
using Xamarin.Forms;

namespace Forms9Patch
{
    public enum ElementShape
    {
        Rectangle,
        Square,
        Circle,
        Elliptical,
        Obround
    }

    [TypeConverter(typeof(ImageConverter))]
    public class Image : View
    {
        public string EmbeddedResourceId { get; set; }

        public static implicit operator Image(string embeddedResourceId) =>
            embeddedResourceId == null ? null : new Image { EmbeddedResourceId = embeddedResourceId };
    }

    public class ImageConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (Image)value;
    }

    /// <summary>
    /// ElementShape and BackgroundImage are only stored in this stub and change nothing on screen,
    /// unlike Forms9Patch, which draws the button in that shape over that image.
    /// </summary>
    public class Button : Xamarin.Forms.Button
    {
        public static readonly BindableProperty ElementShapeProperty =
            BindableProperty.Create(nameof(ElementShape), typeof(ElementShape), typeof(Button), ElementShape.Rectangle);

        public static readonly BindableProperty BackgroundImageProperty =
            BindableProperty.Create(nameof(BackgroundImage), typeof(Image), typeof(Button));

        public ElementShape ElementShape
        {
            get => (ElementShape)GetValue(ElementShapeProperty);
            set => SetValue(ElementShapeProperty, value);
        }

        public Image BackgroundImage
        {
            get => (Image)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }
    }
}
