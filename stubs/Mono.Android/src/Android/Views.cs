// Stand-in for Android.Views in Mono.Android: the native view the device keeps for each shown Xamarin.Forms element.
using Android.Content.Res;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public ColorStateList BackgroundTintList { get; set; }
    }

    public class ViewGroup : View
    {
    }
}
