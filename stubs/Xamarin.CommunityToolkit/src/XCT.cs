// Stands in for Xamarin.CommunityToolkit's XCT.Init.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        // The real call loads the toolkit's platform renderers; this stand-in has none to load.
        public static void Init()
        {
        }
    }
}
