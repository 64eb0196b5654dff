using System;
using System.IO;
using System.Xml.Serialization;

namespace SharedUtil
{
    /// <summary>
    /// Reads and writes an object as XML. Elements absent from the file keep the values that the
    /// constructor gave. With suppressErrors true a failure is swallowed and the default is
    /// returned; with false the exception reaches the caller.
    /// </summary>
    public class BasicSerialization<T>
    {
        public T loadObject(string path, bool suppressErrors)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T) new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception) when (suppressErrors)
            {
                return default(T);
            }
        }

        public void saveObject(T obj, string path, bool suppressErrors)
        {
            try
            {
                using (var stream = File.Create(path))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, obj);
                }
            }
            catch (Exception) when (suppressErrors)
            {
            }
        }
    }
}
