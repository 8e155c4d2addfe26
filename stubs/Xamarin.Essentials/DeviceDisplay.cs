// Stand-in for Xamarin.Essentials.DeviceDisplay and DisplayInfo: the phone's screen, a 1080 x 2340 pixel
// portrait display at density 2.625 (about 411 x 891 device-independent units, the size the Forms
// platform lays pages out at); KeepScreenOn is kept for the host to show.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.625);

        public static bool KeepScreenOn { get; set; }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        // In pixels.
        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }
}
