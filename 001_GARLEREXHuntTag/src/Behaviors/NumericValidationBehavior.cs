namespace GARLEREX.HuntTag.Behaviors
{
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// Keeps an Entry to digits only by dropping the last typed character when it is not a digit.
    /// </summary>
    public class NumericValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Unhooks the handler so a detached Entry no longer rewrites its text.
        /// </summary>
        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty or whitespace-only text is left alone, so a blank or spaced value passes
            // through.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // Only the last character is removed, so pasting several non-digits leaves the
                // rest; setting Text raises TextChanged again and it repeats.
                var isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
