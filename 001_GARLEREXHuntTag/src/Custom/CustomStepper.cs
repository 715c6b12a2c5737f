/*
 * Stepper subclass that adds no members or logic of its own.
 */
namespace GARLEREX.HuntTag.Custom
{
    using Xamarin.Forms;

    public class CustomStepper : Stepper
    {
        public CustomStepper()
        {
        }
    }
}
