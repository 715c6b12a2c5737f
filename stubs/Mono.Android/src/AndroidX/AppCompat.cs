// Stand-in for AndroidX.AppCompat.App in the AndroidX bindings: the activity base class.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
