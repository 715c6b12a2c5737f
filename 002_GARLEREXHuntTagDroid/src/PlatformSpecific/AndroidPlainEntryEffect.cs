using Android.Content.Res;

// The group and id joined by a dot must match the name PlainEntry (001 Effects/PlainEntry.cs) resolves.
[assembly: Xamarin.Forms.ResolutionGroupName("PlainEntryGroup")]
[assembly: Xamarin.Forms.ExportEffect(typeof(GARLEREX.HuntTag.Droid.PlatformSpecific.AndroidPlainEntryEffect), "PlainEntryEffect")]

namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    public class AndroidPlainEntryEffect :
        Xamarin.Forms.Platform.Android.PlatformEffect
    {
        protected override void OnAttached()
        {
            //Called on the native side after the handler (PlatformEffect) gets attached to the native control

            if (Control != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // A transparent background tint hides the underline that Android draws under
                // EditText.
                Android.Graphics.Color transparentBackgroundColor = Android.Graphics.Color.Transparent;
                Control.BackgroundTintList = ColorStateList.ValueOf(transparentBackgroundColor);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        public AndroidPlainEntryEffect()
        {
        }

        /// <summary>
        /// The tint is not restored on detach, so the field stays without its underline.
        /// </summary>
        protected override void OnDetached()
        {
            //Called on the native side after the handler (PlatformEffect) gets removed from the native control

            // By default does nothing.
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
        }
    }
}
