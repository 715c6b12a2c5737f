/*
 * Converts class instances to bytes and back, given the runtime type.
 */
using System;

namespace GARLEREX.Library.Serialization
{
    public interface ICacheSerializer<T> where T : class
    {
        byte[] Serialize(T objectToSerialize);
        T Deserialize(byte[] arrayToDeserialize, Type actualType);
    }
}
