// Stand-in for Android.App.AlertDialog in Mono.Android: Show opens the dialog on the device's screen until a button is answered.
using System;
using System.Collections.Generic;
using Android.Content;
using HuntTagDevice;

namespace Android.App
{
    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>
        /// Which is internal here, so the app's click handlers cannot read it, while in
        /// Mono.Android it is a public property.
        /// </summary>
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>-1 for the positive button, -2 for the negative one.</summary>
        internal int Which { get; }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private AlertDialog()
        {
        }

        public class Builder
        {
            private readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
            private string _title;
            private string _message;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                // Each call adds another button, so a second positive button is shown beside the
                // first, while Android keeps one positive button and a later call replaces it.
                _buttons.Add((text, -1, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add((text, -2, handler));
                return this;
            }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                var buttons = _buttons.ToArray();
                Screen.Open(new OpenDialog("dialog", _title, _message, Array.ConvertAll(buttons, b => b.Text), answer =>
                {
                    if (answer == null)
                    {
                        return true;
                    }
                    var button = Array.Find(buttons, b => b.Text == answer);
                    if (button.Text == null)
                    {
                        return false;
                    }
                    button.Handler?.Invoke(dialog, new DialogClickEventArgs(button.Which));
                    return true;
                }));
                return dialog;
            }
        }
    }
}
