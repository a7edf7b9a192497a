/*
 * Stores a stream's sample rate and unit and writes them to, and reads them from, one XML element.
 * Write uses invariant-culture attributes; Read checks the element name, parses the rate, takes
 * the unit and moves the reader past the element.
 */
using System.Globalization;
using System.Xml;
using Branelor.Tools;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The sample rate and physical unit of a sampled stream, stored as one element
    /// &lt;PhysicalUnitInfoHandler SampleRate=".." Unit=".."/&gt; ahead of the stream settings.
    /// </summary>
    public class PhysicalUnitInfoHandler
    {
        public decimal SampleRate { get; set; }

        public string Unit { get; set; }

        public decimal GetSampleRate()
        {
            return SampleRate;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PhysicalUnitInfoHandler");
            // Invariant culture keeps the decimal point a '.' on every locale, which matches the
            // invariant parse in Read. A null Unit is written as an empty attribute.
            writer.WriteAttributeString("SampleRate", SampleRate.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Unit", Unit ?? string.Empty);
            writer.WriteEndElement();
        }

        public ResultTuple Read(XmlReader reader)
        {
            if (!reader.IsStartElement("PhysicalUnitInfoHandler"))
            {
                return ResultTuple.CreateFailTuple("Expected PhysicalUnitInfoHandler, found " + reader.Name);
            }
            decimal sampleRate;
            // A missing attribute gives null and the parse fails. Float allows exponents, so
            // "2.5E4" reads as 25000. On failure, SampleRate and Unit keep their old values.
            if (!decimal.TryParse(reader.GetAttribute("SampleRate"), NumberStyles.Float, CultureInfo.InvariantCulture, out sampleRate))
            {
                return ResultTuple.CreateFailTuple("Could not read PhysicalUnitInfoHandler SampleRate attribute");
            }
            SampleRate = sampleRate;
            Unit = reader.GetAttribute("Unit");
            reader.Skip();
            return ResultTuple.CreateOkTuple();
        }
    }
}
