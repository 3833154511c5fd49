using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace VALNEVIK.ARLive.Dynamic
{
    /// <summary>
    /// Deep clones through BinaryFormatter; the whole object graph must be serializable or
    /// Serialize throws, and handlers held by non-serialized fields are not copied.
    /// </summary>
    public class ProjectionCloneUtility
    {
        /// <summary>
        /// Clone the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <typeparam name="TPType">The 1st type parameter.</typeparam>
        public static TPType Clone<TPType>(TPType source)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (TPType)formatter.Deserialize(stream);
            }
        }
    }
}
