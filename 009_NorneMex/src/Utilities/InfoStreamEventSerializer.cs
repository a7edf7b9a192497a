/*
 * Lets YAXLib store an InfoStreamEvent by handing the work to the event's own Write and Read
 * methods. Serializing writes the event into a string and attaches it as a child element;
 * deserializing passes the element's inner XML to a new event's Read. Only the element form
 * carries data; the attribute and value forms write nothing or fixed text and read back an empty
 * event.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using YAXLib;

namespace NorneMex.Utilities
{
    public class InfoStreamEventSerializer : ICustomSerializer<Branelor.DataStream.InfoStreamEvent>
    {
        public void SerializeToAttribute(Branelor.DataStream.InfoStreamEvent objectToSerialize, XAttribute attrToFill)
        {
        }

        public void SerializeToElement(Branelor.DataStream.InfoStreamEvent objectToSerialize, XElement elemToFill)
        {
            // A null event leaves elemToFill unchanged.
            if (objectToSerialize != null)
            {
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = System.Text.Encoding.UTF8;
                // Without a declaration the written text is a bare element fragment, ready for
                // XElement.Parse.
                settings.OmitXmlDeclaration = true;
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    objectToSerialize.Write(writer);
                }

                elemToFill.Add(XElement.Parse(sb.ToString()));
            }
        }

        public string SerializeToValue(Branelor.DataStream.InfoStreamEvent objectToSerialize)
        {
            return "SerializeToValue: InfoStreamEvent";
        }

        public Branelor.DataStream.InfoStreamEvent DeserializeFromAttribute(XAttribute attribute)
        {
            return new Branelor.DataStream.InfoStreamEvent();
        }

        public Branelor.DataStream.InfoStreamEvent DeserializeFromElement(XElement element)
        {
            Branelor.DataStream.InfoStreamEvent ise = new Branelor.DataStream.InfoStreamEvent();
            // An element with no content yields a default-constructed event without calling Read.
            if (element.InnerXML() != string.Empty)
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(element.InnerXML())))
                {
                    ise.Read(reader);
                }
            }

            return ise;
        }

        public Branelor.DataStream.InfoStreamEvent DeserializeFromValue(string value)
        {
            return new Branelor.DataStream.InfoStreamEvent();
        }
    }
}
