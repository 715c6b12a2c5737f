// Stand-in for Xamarin.Forms.Platform.Android.PlatformEffect: an effect on the native view the device keeps for its element.
namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }
}
