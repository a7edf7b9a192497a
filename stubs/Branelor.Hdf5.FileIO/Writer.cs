// Stand-in for the maker's Branelor.Hdf5.FileIO (the writer of the "HDF5New" layout), which can't be had here:
// the members H5RawDataFileNew calls, writing through the HDF5DotNet stand-in. Its layout (times in µs):
//
//  /                          i64 DateTimeTicks, str ProgramName, str ProgramVersion           (Open: FileMeta)
//  └── <acquisition>          i64 DateTicks, i64 From, i64 Duration (0 until UpdateAcquisitionDuration)
//      └── Stream_<n>         n = 0, 1, ... in the order of AddStream;
//          │                  str StreamGUID, str StreamType (Analog|Frame|Event|Segment), str DataSubType, str Label
//          ├── Info           compound, one row per entity (Entities.GetIDs() order): i32 ID, VL str Label,
//          │                  + analog/frame: i64 Tick, i32 ADZero; frame: + i32 Width, i32 Height;
//          │                  segment: + i64 PreInterval, i64 PostInterval
//          │   analog (AddStreamDatasets; WriteChannel appends one packet):
//          ├── ChannelData            i32 [#entities, samples]/[#entities, ∞]; row i = entity of Info row i
//          ├── ChannelDataTimeStamps  i64 [packets, 3]/[∞, 3]: timestamp, first column, last column of the packet
//          │   frame (AddStreamDatasets; WriteDataBlock appends one block):
//          ├── FrameData_<entityID>            [frames, Width, Height]/[∞, Width, Height], element type of the block
//          ├── FrameDataTimeStamps_<entityID>  i64 [blocks, 3]/[∞, 3]: from, to, first frame of the block
//          │   event (WriteEvent appends one event; made with the entity's first event):
//          └── EventEntity_<entityID>          i64 [events, 2]/[∞, 2]: timestamp, duration
// Segment streams get their group and Info only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Branelor.DataStream;
using HDF5DotNet;

namespace Branelor.Hdf5.FileIO
{
    public class FileMeta
    {
        public long DateTimeTicks { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
    }

    public class DataSourceMeta
    {
        public long DateTicks { get; set; }
        public long From { get; set; }
    }

    /// <summary>The time range of a data block, From to To (µs).</summary>
    public class DataBlockMeta
    {
        public long From { get; set; }
        public long To { get; set; }
    }

    public class DataBlock<T>
    {
        public DataBlock(T[] data, int[] dimensions, DataBlockMeta meta)
        {
            Data = data;
            Dimensions = dimensions;
            Meta = meta;
        }

        public T[] Data { get; }
        public int[] Dimensions { get; }
        public DataBlockMeta Meta { get; }
    }

    /// <summary>A group of the file: the acquisition or a stream.</summary>
    public class Hdf5Group
    {
        internal Hdf5Group(H5GroupId id) { Id = id; }
        internal readonly H5GroupId Id;
        internal readonly Dictionary<string, Appendable> DataSets = new Dictionary<string, Appendable>();
        internal readonly Dictionary<int, int> RowOfEntity = new Dictionary<int, int>();
    }

    public class Writer
    {
        H5FileId file;
        Hdf5Group acquisition;
        int streamCount;
        readonly List<Hdf5Group> groups = new List<Hdf5Group>();
        readonly Dictionary<Guid, Hdf5Group> streams = new Dictionary<Guid, Hdf5Group>();

        public FileMeta FileMeta { get; private set; }

        /// <summary>Creates the file; an existing one is overwritten unless exclusive is set (then it fails).</summary>
        public void Open(string fileName, FileMeta meta, bool exclusive)
        {
            file = H5F.create(fileName, exclusive ? H5F.CreateMode.ACC_EXCL : H5F.CreateMode.ACC_TRUNC);
            FileMeta = meta;
            var root = H5G.open(file, "/");
            WriteAttribute(root, "DateTimeTicks", meta.DateTimeTicks);
            WriteAttribute(root, "ProgramName", meta.ProgramName);
            WriteAttribute(root, "ProgramVersion", meta.ProgramVersion);
            H5G.close(root);
        }

        public Hdf5Group AddAcquisition(string name, DataSourceMeta meta)
        {
            acquisition = NewGroup(file, name);
            WriteAttribute(acquisition.Id, "DateTicks", meta.DateTicks);
            WriteAttribute(acquisition.Id, "From", meta.From);
            WriteAttribute(acquisition.Id, "Duration", 0L);
            return acquisition;
        }

        public void UpdateAcquisitionDuration(long duration)
        {
            var attribute = H5A.open(acquisition.Id, "Duration");
            H5A.write(attribute, new H5DataTypeId(H5T.H5Type.NATIVE_LLONG), new H5Array<long>(new[] { duration }));
            H5A.close(attribute);
        }

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamAnalog stream) =>
            AddStream(parent, stream, "Analog", stream.DataSubType.ToString(), stream.Entities.GetIDs(), Analog(stream.Entities.GetItem));

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamFrame stream)
        {
            var columns = Analog(stream.Entities.GetItem).Concat(new Column[] {
                new Column("Width", H5T.H5Type.NATIVE_INT, id => stream.Entities.GetItem(id).Frame.Width),
                new Column("Height", H5T.H5Type.NATIVE_INT, id => stream.Entities.GetItem(id).Frame.Height) });
            return AddStream(parent, stream, "Frame", stream.DataSubType.ToString(), stream.Entities.GetIDs(), columns);
        }

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamEvent stream) =>
            AddStream(parent, stream, "Event", stream.DataSubType.ToString(), stream.Entities.GetIDs(),
                new[] { new Column("Label", H5T.H5Type.C_S1, id => stream.Entities.GetItem(id).Label) });

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamSegment stream) =>
            AddStream(parent, stream, "Segment", stream.DataSubType.ToString(), stream.Entities.GetIDs(), new[] {
                new Column("Label", H5T.H5Type.C_S1, id => stream.Entities.GetItem(id).Label),
                new Column("PreInterval", H5T.H5Type.NATIVE_LLONG, id => stream.Entities.GetItem(id).PreInterval),
                new Column("PostInterval", H5T.H5Type.NATIVE_LLONG, id => stream.Entities.GetItem(id).PostInterval) });

        public void AddStreamDatasets(Hdf5Group streamGroup, InfoStreamAnalog stream)
        {
            streamGroup.DataSets["ChannelData"] = new Appendable(streamGroup.Id, "ChannelData", H5T.H5Type.NATIVE_INT,
                new long[] { streamGroup.RowOfEntity.Count, 0 }, 1, 1000);
            streamGroup.DataSets["ChannelDataTimeStamps"] = new Appendable(streamGroup.Id, "ChannelDataTimeStamps", H5T.H5Type.NATIVE_LLONG,
                new long[] { 0, 3 }, 0, 100);
        }

        public void AddStreamDatasets(Hdf5Group streamGroup, InfoStreamFrame stream)
        {
            foreach (var id in stream.Entities.GetIDs())
            {
                var frame = stream.Entities.GetItem(id).Frame;
                streamGroup.DataSets["FrameData_" + id] = new Appendable(streamGroup.Id, "FrameData_" + id, H5T.H5Type.NATIVE_SHORT,
                    new long[] { 0, frame.Width, frame.Height }, 0, 1);
                streamGroup.DataSets["FrameDataTimeStamps_" + id] = new Appendable(streamGroup.Id, "FrameDataTimeStamps_" + id, H5T.H5Type.NATIVE_LLONG,
                    new long[] { 0, 3 }, 0, 100);
            }
        }

        /// <summary>Appends a block [frames, Width, Height] of the entity, which covers from..to.</summary>
        public void WriteDataBlock<T>(Guid streamKey, int entityId, long from, long to, DataBlock<T> block)
        {
            var stream = streams[streamKey];
            var data = stream.DataSets["FrameData_" + entityId];
            var first = data.Length;
            data.Append(block.Data, block.Dimensions[0]);
            stream.DataSets["FrameDataTimeStamps_" + entityId].Append(new[] { from, to, first }, 1);
        }

        /// <summary>Appends the event to the dataset of its entity (ev.EventID).</summary>
        public void WriteEvent<T>(Guid streamKey, DataEvent<T> ev) where T : struct
        {
            var stream = streams[streamKey];
            var name = "EventEntity_" + ev.EventID;
            if (!stream.DataSets.TryGetValue(name, out var data))
            {
                data = stream.DataSets[name] = new Appendable(stream.Id, name, H5T.H5Type.NATIVE_LLONG, new long[] { 0, 2 }, 0, 100);
            }
            data.Append(new[] { ev.TimeStamp, ev.Duration }, 1);
        }

        /// <summary>Appends one chunk per entity as columns of ChannelData; the packet starts at timeStamp.</summary>
        public void WriteChannel(Guid streamKey, long timeStamp, RawDataPacket<int> packet)
        {
            var stream = streams[streamKey];
            var chunks = packet.Chunks.Where(c => c.Value != null).ToList();
            var length = chunks.Count == 0 ? 0 : chunks.Max(c => c.Value.Data.Length);
            if (length == 0)
            {
                return;
            }
            var rows = stream.RowOfEntity.Count;
            var buffer = new int[rows * length];
            foreach (var chunk in chunks)
            {
                Array.Copy(chunk.Value.Data, 0, buffer, stream.RowOfEntity[chunk.Key] * length, chunk.Value.Data.Length);
            }
            var data = stream.DataSets["ChannelData"];
            var first = data.Length;
            data.Append(buffer, length);
            stream.DataSets["ChannelDataTimeStamps"].Append(new[] { timeStamp, first, first + length - 1 }, 1);
        }

        public void Close()
        {
            foreach (var group in groups)
            {
                foreach (var data in group.DataSets.Values)
                {
                    data.Close();
                }
                H5G.close(group.Id);
            }
            groups.Clear();
            streams.Clear();
            H5F.close(file);
            file = null;
        }

        Hdf5Group NewGroup(H5LocId parent, string name)
        {
            var group = new Hdf5Group(H5G.create(parent, name));
            groups.Add(group);
            return group;
        }

        Hdf5Group AddStream(Hdf5Group parent, InfoStreamBase stream, string type, string subType, List<int> ids, IEnumerable<Column> columns)
        {
            var group = NewGroup(parent.Id, "Stream_" + streamCount++);
            WriteAttribute(group.Id, "StreamGUID", stream.Stream.ToString());
            WriteAttribute(group.Id, "StreamType", type);
            WriteAttribute(group.Id, "DataSubType", subType);
            WriteAttribute(group.Id, "Label", stream.Label);
            for (var i = 0; i < ids.Count; i++)
            {
                group.RowOfEntity[ids[i]] = i;
            }
            WriteInfo(group.Id, ids, new[] { new Column("ID", H5T.H5Type.NATIVE_INT, id => id) }.Concat(columns).ToList());
            streams[stream.Stream] = group;
            return group;
        }

        static IEnumerable<Column> Analog<TInfo>(Func<int, TInfo> entity) where TInfo : InfoBaseAnalog => new[] {
            new Column("Label", H5T.H5Type.C_S1, id => entity(id).Label),
            new Column("Tick", H5T.H5Type.NATIVE_LLONG, id => entity(id).Tick),
            new Column("ADZero", H5T.H5Type.NATIVE_INT, id => entity(id).ADZero) };

        sealed class Column
        {
            public Column(string name, H5T.H5Type type, Func<int, object> value) { Name = name; Type = type; Value = value; }
            public readonly string Name;
            public readonly H5T.H5Type Type; // C_S1: a variable-length string
            public readonly Func<int, object> Value;
        }

        /// <summary>The Info table: a packed compound, one row per entity.</summary>
        static void WriteInfo(H5GroupId group, List<int> ids, List<Column> columns)
        {
            var stringType = H5T.create(H5T.CreateClass.STRING, -1);
            var sizes = columns.Select(c => c.Type == H5T.H5Type.C_S1 ? H5T.getSize(stringType) : H5T.getSize(c.Type)).ToList();
            var type = H5T.create(H5T.CreateClass.COMPOUND, sizes.Sum());
            for (int i = 0, offset = 0; i < columns.Count; offset += sizes[i++])
            {
                if (columns[i].Type == H5T.H5Type.C_S1) H5T.insert(type, columns[i].Name, offset, stringType);
                else H5T.insert(type, columns[i].Name, offset, columns[i].Type);
            }
            var strings = new List<IntPtr>();
            var bytes = new List<byte>();
            foreach (var id in ids)
            {
                foreach (var column in columns)
                {
                    var value = column.Value(id);
                    switch (column.Type)
                    {
                        case H5T.H5Type.C_S1:
                            var text = Encoding.UTF8.GetBytes((value ?? "") + "\0");
                            var pointer = Marshal.AllocHGlobal(text.Length);
                            Marshal.Copy(text, 0, pointer, text.Length);
                            strings.Add(pointer);
                            bytes.AddRange(BitConverter.GetBytes(pointer.ToInt64()));
                            break;
                        case H5T.H5Type.NATIVE_INT:
                            bytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(value)));
                            break;
                        default:
                            bytes.AddRange(BitConverter.GetBytes(Convert.ToInt64(value)));
                            break;
                    }
                }
            }
            var space = H5S.create_simple(1, new long[] { ids.Count });
            var data = H5D.create(group, "Info", type, space);
            if (ids.Count > 0) H5D.write(data, type, new H5Array<byte>(bytes.ToArray()));
            strings.ForEach(Marshal.FreeHGlobal);
            H5D.close(data);
            H5S.close(space);
            H5T.close(type);
            H5T.close(stringType);
        }

        static void WriteAttribute(H5ObjectWithAttributes target, string name, long value)
        {
            var space = H5S.create(H5S.H5SClass.SCALAR);
            var type = new H5DataTypeId(H5T.H5Type.NATIVE_LLONG);
            var attribute = H5A.create(target, name, type, space);
            H5A.write(attribute, type, new H5Array<long>(new[] { value }));
            H5A.close(attribute);
            H5S.close(space);
        }

        /// <summary>A scalar fixed-length string attribute of the exact byte length (one zero byte when empty).</summary>
        static void WriteAttribute(H5ObjectWithAttributes target, string name, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(value) ? "\0" : value);
            var space = H5S.create(H5S.H5SClass.SCALAR);
            var type = H5T.copy(H5T.H5Type.C_S1);
            H5T.setSize(type, bytes.Length);
            var attribute = H5A.create(target, name, type, space);
            H5A.write(attribute, type, new H5Array<byte>(bytes));
            H5A.close(attribute);
            H5T.close(type);
            H5S.close(space);
        }
    }

    /// <summary>A chunked dataset that grows along one axis; the other dimensions are fixed.</summary>
    internal sealed class Appendable
    {
        readonly H5DataSetId dataSet;
        readonly long[] dims;
        readonly int axis;

        public Appendable(H5GroupId group, string name, H5T.H5Type elementType, long[] dims, int axis, long chunk)
        {
            this.dims = dims;
            this.axis = axis;
            var maxDims = (long[])dims.Clone();
            maxDims[axis] = -1;
            var chunkDims = (long[])dims.Clone();
            chunkDims[axis] = chunk;
            var space = H5S.create_simple(dims.Length, dims, maxDims);
            var properties = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            H5P.setChunk(properties, chunkDims);
            var defaults = new H5PropertyListId(H5P.Template.DEFAULT);
            dataSet = H5D.create(group, name, new H5DataTypeId(elementType), space, defaults, properties, defaults);
            H5P.close(properties);
            H5S.close(space);
        }

        public long Length => dims[axis];

        /// <summary>Appends count slices along the axis; data holds them in C order of [.., count, ..].</summary>
        public void Append<T>(T[] data, long count)
        {
            var start = new long[dims.Length];
            start[axis] = dims[axis];
            dims[axis] += count;
            H5D.setExtent(dataSet, dims);
            var selection = (long[])dims.Clone();
            selection[axis] = count;
            var fileSpace = H5D.getSpace(dataSet);
            H5S.selectHyperslab(fileSpace, H5S.SelectOperator.SET, start, selection);
            var memorySpace = H5S.create_simple(selection.Length, selection);
            H5D.write(dataSet, MemoryType(typeof(T)), memorySpace, fileSpace, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(data));
            H5S.close(memorySpace);
            H5S.close(fileSpace);
        }

        public void Close() => H5D.close(dataSet);

        static H5DataTypeId MemoryType(Type element) => new H5DataTypeId(
            element == typeof(short) ? H5T.H5Type.NATIVE_SHORT : element == typeof(int) ? H5T.H5Type.NATIVE_INT : H5T.H5Type.NATIVE_LLONG);
    }
}
