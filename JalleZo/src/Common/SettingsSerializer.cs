using System.IO;
using System.Xml.Serialization;

namespace JalleZo.Common
{
    /// <summary>
    /// Writes and reads settings as XML
    /// </summary>
    public static class SettingsSerializer<T>
    {
        private static XmlSerializer serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Writes settings into the stream and closes it
        /// </summary>
        public static void Serialize(Stream stream, ref T settings)
        {
            using (stream)
                serializer.Serialize(stream, settings);
        }

        /// <summary>
        /// Reads settings from the stream and closes it
        /// </summary>
        public static T Deserialize(Stream stream)
        {
            using (stream)
                return (T)serializer.Deserialize(stream);
        }
    }
}
