/*
 * Converts class instances to bytes and back without a type argument.
 */
namespace GARLEREX.Library.Serialization
{
    public interface ISerializer<T> where T : class
    {
        byte[] Serialize(T objectToSerialize);
        T Deserialize(byte[] arrayToDeserialize);
    }
}
