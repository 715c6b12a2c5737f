/*
 * Toggles a password field's eye button. Each tap sets the button's image from the current
 * HidePassword value, then flips that value and raises PropertyChanged so bound controls can
 * follow it.
 */
using System.ComponentModel;
using GARLEREX.HuntTag.Style.Fonts;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Views
{
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged

    {
        bool _hidePassword = true;
        public bool HidePassword
        {
            get
            {
                return _hidePassword;
            }
            set
            {// Set method
                if (_hidePassword != value)
                {
                    _hidePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }

        public string ShowIcon { get; set; } = "FA-S-Eye";
        public string HideIcon { get; set; } = "FA-S-EyeSlash";

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void Invoke(ImageButton sender)
        {
            // Example: HidePassword starts as true, so the first tap shows the EyeSlash glyph and
            // sets it to false. The second tap shows Eye and sets it back to true.
            sender.Source = HidePassword ? DefinedFonts.EyeSlash : DefinedFonts.Eye;
            HidePassword = !HidePassword;
        }

        FontImageSource GetFontImageSource(string glyph) =>
           new FontImageSource { Glyph = glyph };
    }
}
