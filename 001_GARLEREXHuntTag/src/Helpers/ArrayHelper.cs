/*
 * Turns an object into bytes and back with BinaryFormatter; ByteArrayToObject reverses
 * ObjectToByteArray.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GARLEREX.HuntTag.Helpers
{
    public class ArrayHelper
    {
        public static byte[] ObjectToByteArray(object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static object ByteArrayToObject(byte[] arrBytes)
        {
            using (var memStream = new MemoryStream())
            {
                var binForm = new BinaryFormatter();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                // The stream is rewound after writing, because Deserialize reads from the current
                // position.
                memStream.Seek(0, SeekOrigin.Begin);
                return binForm.Deserialize(memStream);
            }
        }
    }
}
