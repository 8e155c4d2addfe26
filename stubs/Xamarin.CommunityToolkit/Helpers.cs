// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: the toolkit's start-up call (the stand-in needs no set-up).
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}
