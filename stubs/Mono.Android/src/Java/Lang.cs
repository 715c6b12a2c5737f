// Stand-in for Java.Lang in Mono.Android: the base object of Android types and the Java string the head passes as a char sequence.
namespace Java.Lang
{
    public class Object
    {
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}
