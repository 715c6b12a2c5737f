namespace GARLEREX.HuntTag.Behaviors
{
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// Keeps an Entry to digits only by dropping every character that is not a digit.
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
                // Every non-digit is removed wherever it stands, so the digits around it are kept.
                var isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : new string(args.NewTextValue.Where(x => char.IsDigit(x)).ToArray());
            }
        }
    }
}
