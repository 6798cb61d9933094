// Stand-in for the maker's message encoder (XmlManagedMsg): writes a message as XML.
using System.IO;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public static class XMLEncoder
    {
        public static string encode(object message)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(message.GetType()).Serialize(writer, message);
                return writer.ToString();
            }
        }
    }
}
