/*
 * Returns an element's child markup as a string, without the element's own start and end tags.
 */
using System.Xml;
using System.Xml.Linq;

namespace NorneMex.Utilities
{
    public static class XElementExtension
    {
        public static string InnerXML(this XElement el)
        {
            XmlReader reader = el.CreateReader();
            // CreateReader starts before the element; MoveToContent puts the reader on it so
            // ReadInnerXml returns its contents.
            reader.MoveToContent();
            return reader.ReadInnerXml();
        }
    }
}
