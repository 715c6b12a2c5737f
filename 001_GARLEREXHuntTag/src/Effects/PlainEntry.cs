/*
 * A routing effect that resolves to the effect registered as PlainEntryGroup.PlainEntryEffect.
 */
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Effects
{
    public class PlainEntry : RoutingEffect
    {
        public PlainEntry() : base("PlainEntryGroup.PlainEntryEffect") { }
    }
}
