// Stand-in for the stream and entity descriptors of the maker's Branelor.DataStream library, which can't
// be had here: only the members the project's files use. Field types are the ones the HDF5 writer packs.
// InfoStreamBase.Write emits one <StreamInfo> element (stream members as attributes, one child element
// per entity named by its class, source channels as <SourceChannel> children); Read takes it back, from a
// reader on that element or on a wrapper element around it, and stops on its end element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Branelor.DataStream
{
    public abstract class InfoBase
    {
        public int ID { get; set; }

        public int GroupID { get; set; }

        public string Label { get; set; } = string.Empty;

        public int Version { get; set; } = 1;

        public enRawDataType RawDataType { get; set; }

        /// <summary>Bytes per raw sample.</summary>
        public int RawDataBytes { get; set; } = 4;
    }

    /// <summary>Sampled entity: value = (raw − ADZero) × conversion factor, one sample every Tick µs.</summary>
    public abstract class InfoBaseAnalog : InfoBase
    {
        public Unit Unit { get; set; } = new Unit(enUnit.V, -12);

        public long Tick { get; set; }

        public int ADZero { get; set; }

        /// <summary>−1 = unknown.</summary>
        public int ADCBits { get; set; } = -1;

        public string HighPassFilterType { get; set; } = string.Empty;

        public double HighPassFilterCutOffFrequency { get; set; }

        public int HighPassFilterOrder { get; set; }

        public string LowPassFilterType { get; set; } = string.Empty;

        public double LowPassFilterCutOffFrequency { get; set; }

        public int LowPassFilterOrder { get; set; }
    }

    public class InfoChannel : InfoBaseAnalog
    {
        public long ConversionFactor { get; set; } = 1;

        public int ElectrodeGroup { get; set; }
    }

    /// <summary>A sensor array; one frame holds Frame.Width × Frame.Height samples, column-major.</summary>
    public class InfoFrame : InfoBaseAnalog
    {
        public int SensorSpacing { get; set; }

        public Rectangle Frame { get; set; }

        public Rectangle ReferenceFrame { get; set; }

        /// <summary>Height × Width factors.</summary>
        public long[,] SensorConversionFactors { get; set; } = new long[0, 0];
    }

    public class InfoEvent : InfoBase
    {
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();
    }

    public class InfoSegment : InfoBase
    {
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();

        /// <summary>µs before the segment's time stamp.</summary>
        public long PreInterval { get; set; }

        /// <summary>µs after the segment's time stamp.</summary>
        public long PostInterval { get; set; }

        public enSegmentSubType SegmentType { get; set; }
    }

    public class InfoTimeStamp : InfoBase
    {
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();

        public Unit Unit { get; set; } = new Unit(enUnit.s, -6);
    }

    /// <summary>The entities of a stream keyed by their ID, in the order they were added.</summary>
    public class StreamItems<T> : IEnumerable<T> where T : InfoBase
    {
        private readonly Dictionary<int, T> items = new Dictionary<int, T>();

        public int Count => items.Count;

        /// <summary>A fresh list of the IDs.</summary>
        public List<int> GetIDs() => new List<int>(items.Keys);

        public Dictionary<int, T> GetItems() => items;

        public IEnumerable<T> GetItems(int groupId) => items.Values.Where(i => i.GroupID == groupId).ToList();

        public T GetItem(int id) => items.TryGetValue(id, out var item) ? item : null;

        public T this[int id] => GetItem(id);

        public void Add(T item) => items.Add(item.ID, item);

        public bool Remove(int id) => items.Remove(id);

        public IEnumerator<T> GetEnumerator() => items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class InfoStreamBase
    {
        private const string ElementName = "StreamInfo";

        public Guid Stream { get; set; }

        public Guid SourceStream { get; set; }

        public enStreamType StreamType { get; set; }

        public string Label { get; set; } = string.Empty;

        public int Version { get; set; } = 1;

        /// <summary>The class name; settings files use it as the element name.</summary>
        public string Name => GetType().Name;

        protected abstract IEnumerable<InfoBase> EntityList { get; }

        protected abstract Type EntityType { get; }

        protected abstract void AddEntity(InfoBase entity);

        public InfoStreamBase Copy()
        {
            var copy = (InfoStreamBase)Activator.CreateInstance(GetType());
            copy.FromXml(ToXml());
            return copy;
        }

        public void Write(XmlWriter writer) => ToXml().WriteTo(writer);

        /// <summary>Reads the StreamInfo element and leaves the reader on its end element.</summary>
        public InfoStreamBase Read(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.LocalName != ElementName)
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            var element = new XElement(ElementName);
            bool empty = reader.IsEmptyElement;
            while (reader.MoveToNextAttribute())
                element.SetAttributeValue(reader.LocalName, reader.Value);
            reader.MoveToElement();
            reader.ReadStartElement();
            if (!empty)
                while (reader.MoveToContent() == XmlNodeType.Element)
                    element.Add(XNode.ReadFrom(reader));
            FromXml(element);
            return this;
        }

        private XElement ToXml()
        {
            var element = new XElement(ElementName, string.Empty);
            XmlProps.Save(this, element);
            foreach (var entity in EntityList)
            {
                var entityElement = new XElement(entity.GetType().Name);
                XmlProps.Save(entity, entityElement);
                if (entity.GetType().GetProperty("SourceChannels")?.GetValue(entity) is Dictionary<int, InfoChannel> sources)
                    foreach (var source in sources.Values)
                    {
                        var sourceElement = new XElement("SourceChannel");
                        XmlProps.Save(source, sourceElement);
                        entityElement.Add(sourceElement);
                    }
                element.Add(entityElement);
            }
            return element;
        }

        private void FromXml(XElement element)
        {
            XmlProps.Load(this, element);
            foreach (var entityElement in element.Elements())
            {
                var entity = (InfoBase)Activator.CreateInstance(EntityType);
                XmlProps.Load(entity, entityElement);
                if (entity.GetType().GetProperty("SourceChannels")?.GetValue(entity) is Dictionary<int, InfoChannel> sources)
                    foreach (var sourceElement in entityElement.Elements("SourceChannel"))
                    {
                        var source = new InfoChannel();
                        XmlProps.Load(source, sourceElement);
                        sources[source.ID] = source;
                    }
                AddEntity(entity);
            }
        }
    }

    public abstract class InfoStream<TItem, TSubType> : InfoStreamBase where TItem : InfoBase, new() where TSubType : struct, Enum
    {
        protected InfoStream(enStreamType streamType) { StreamType = streamType; }

        public TSubType DataSubType { get; set; }

        public StreamItems<TItem> Entities { get; } = new StreamItems<TItem>();

        protected override IEnumerable<InfoBase> EntityList => Entities;

        protected override Type EntityType => typeof(TItem);

        protected override void AddEntity(InfoBase entity) => Entities.Add((TItem)entity);
    }

    public class InfoStreamAnalog : InfoStream<InfoChannel, enAnalogSubType>
    {
        public InfoStreamAnalog() : base(enStreamType.Analog) { }
    }

    public class InfoStreamFrame : InfoStream<InfoFrame, enFrameSubType>
    {
        public InfoStreamFrame() : base(enStreamType.Frame) { }
    }

    public class InfoStreamEvent : InfoStream<InfoEvent, enEventSubType>
    {
        public InfoStreamEvent() : base(enStreamType.Event) { }
    }

    public class InfoStreamSegment : InfoStream<InfoSegment, enSegmentSubType>
    {
        public InfoStreamSegment() : base(enStreamType.Segment) { }
    }

    public class InfoStreamTimeStamp : InfoStream<InfoTimeStamp, enTimeStampSubType>
    {
        public InfoStreamTimeStamp() : base(enStreamType.TimeStamp) { }
    }

    /// <summary>Writes and reads the settable scalar properties of an object as XML attributes.</summary>
    internal static class XmlProps
    {
        private static IEnumerable<PropertyInfo> Scalars(object o) =>
            o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.PropertyType != typeof(Dictionary<int, InfoChannel>));

        public static void Save(object o, XElement element)
        {
            foreach (var p in Scalars(o))
            {
                object v = p.GetValue(o);
                string text = v switch
                {
                    null => null,
                    Unit u => u.Type + " " + u.Exponent.ToString(CultureInfo.InvariantCulture),
                    Rectangle r => string.Join(" ", r.X, r.Y, r.Width, r.Height),
                    long[,] m => string.Join(" ", new long[] { m.GetLength(0), m.GetLength(1) }.Concat(m.Cast<long>())),
                    _ => Convert.ToString(v, CultureInfo.InvariantCulture)
                };
                if (text != null)
                    element.SetAttributeValue(p.Name, text);
            }
        }

        public static void Load(object o, XElement element)
        {
            foreach (var p in Scalars(o))
            {
                string text = (string)element.Attribute(p.Name);
                if (text == null)
                    continue;
                var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Type t = p.PropertyType;
                object v;
                if (t.IsEnum) v = Enum.Parse(t, text);
                else if (t == typeof(Guid)) v = Guid.Parse(text);
                else if (t == typeof(Unit)) v = new Unit(Enum.Parse<enUnit>(parts[0]), int.Parse(parts[1], CultureInfo.InvariantCulture));
                else if (t == typeof(Rectangle)) v = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                else if (t == typeof(long[,]))
                {
                    var n = parts.Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    var m = new long[n[0], n[1]];
                    for (int i = 0; i < m.Length; i++)
                        m[i / n[1], i % n[1]] = n[2 + i];
                    v = m;
                }
                else v = Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                p.SetValue(o, v);
            }
        }
    }
}
