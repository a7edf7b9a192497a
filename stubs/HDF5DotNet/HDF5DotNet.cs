// Stand-in for HDF5DotNet: the ids, H5Array<T>, HDFException and the H5F/H5G/H5D/H5S/H5T/H5A/H5P members TorvaDex calls, over libhdf5.
using System;

namespace HDF5DotNet
{
    public class HDFException : Exception
    {
        public HDFException(string message) : base(message) { }
    }

    public abstract class H5Id
    {
        protected H5Id(long id) { Id = id; }
        public long Id { get; }
    }

    public abstract class H5ObjectWithAttributes : H5Id { protected H5ObjectWithAttributes(long id) : base(id) { } }
    public abstract class H5LocId : H5ObjectWithAttributes { protected H5LocId(long id) : base(id) { } }
    public class H5FileId : H5LocId { internal H5FileId(long id) : base(id) { } }
    public class H5GroupId : H5LocId { internal H5GroupId(long id) : base(id) { } }
    public class H5DataSetId : H5ObjectWithAttributes { internal H5DataSetId(long id) : base(id) { } }
    public class H5DataSpaceId : H5Id { internal H5DataSpaceId(long id) : base(id) { } }
    public class H5AttributeId : H5Id { internal H5AttributeId(long id) : base(id) { } }

    public class H5DataTypeId : H5Id
    {
        internal H5DataTypeId(long id) : base(id) { }
        /// <summary>The predefined type itself (not a copy: never close it).</summary>
        public H5DataTypeId(H5T.H5Type type) : base(Native.Type(type)) { }
    }

    public class H5PropertyListId : H5Id
    {
        internal H5PropertyListId(long id) : base(id) { }
        public H5PropertyListId(H5P.Template template) : base((long)template) { }
    }

    /// <summary>A managed array handed to libhdf5 pinned for the duration of one call.</summary>
    public class H5Array<T>
    {
        internal readonly T[] Data;
        public H5Array(T[] data) { Data = data; }
    }

    public static class H5F
    {
        public enum CreateMode : uint { ACC_TRUNC = 2, ACC_EXCL = 4 }
        public enum OpenMode : uint { ACC_RDONLY = 0, ACC_RDWR = 1 }

        public static H5FileId create(string fileName, CreateMode mode) =>
            new H5FileId(Native.Check(Native.H5Fcreate(fileName, (uint)mode, 0, 0), "H5Fcreate"));
        public static H5FileId open(string fileName, OpenMode mode) =>
            new H5FileId(Native.Check(Native.H5Fopen(fileName, (uint)mode, 0), "H5Fopen"));
        public static void close(H5FileId fileId) => Native.Check(Native.H5Fclose(fileId.Id), "H5Fclose");
    }

    public static class H5G
    {
        public static H5GroupId create(H5LocId loc, string name) =>
            new H5GroupId(Native.Check(Native.H5Gcreate2(loc.Id, name, 0, 0, 0), "H5Gcreate2"));
        public static H5GroupId open(H5LocId loc, string name) =>
            new H5GroupId(Native.Check(Native.H5Gopen2(loc.Id, name, 0), "H5Gopen2"));
        public static void close(H5GroupId groupId) => Native.Check(Native.H5Gclose(groupId.Id), "H5Gclose");
    }

    public static class H5D
    {
        public static H5DataSetId create(H5LocId loc, string name, H5DataTypeId type, H5DataSpaceId space) =>
            new H5DataSetId(Native.Check(Native.H5Dcreate2(loc.Id, name, type.Id, space.Id, 0, 0, 0), "H5Dcreate2"));
        public static H5DataSetId create(H5LocId loc, string name, H5DataTypeId type, H5DataSpaceId space,
            H5PropertyListId linkCreate, H5PropertyListId dataSetCreate, H5PropertyListId dataSetAccess) =>
            new H5DataSetId(Native.Check(Native.H5Dcreate2(loc.Id, name, type.Id, space.Id, linkCreate.Id, dataSetCreate.Id, dataSetAccess.Id), "H5Dcreate2"));
        public static H5DataSetId open(H5LocId loc, string name) =>
            new H5DataSetId(Native.Check(Native.H5Dopen2(loc.Id, name, 0), "H5Dopen2"));

        /// <summary>Writes the whole data set (H5S_ALL).</summary>
        public static void write<T>(H5DataSetId dataSet, H5DataTypeId memType, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Dwrite(dataSet.Id, memType.Id, 0, 0, 0, p), "H5Dwrite");
        public static void write<T>(H5DataSetId dataSet, H5DataTypeId memType, H5DataSpaceId memSpace, H5DataSpaceId fileSpace,
            H5PropertyListId transfer, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Dwrite(dataSet.Id, memType.Id, memSpace.Id, fileSpace.Id, transfer.Id, p), "H5Dwrite");

        /// <summary>Reads the whole data set (H5S_ALL).</summary>
        public static void read<T>(H5DataSetId dataSet, H5DataTypeId memType, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Dread(dataSet.Id, memType.Id, 0, 0, 0, p), "H5Dread");
        public static void read<T>(H5DataSetId dataSet, H5DataTypeId memType, H5DataSpaceId memSpace, H5DataSpaceId fileSpace,
            H5PropertyListId transfer, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Dread(dataSet.Id, memType.Id, memSpace.Id, fileSpace.Id, transfer.Id, p), "H5Dread");

        public static void setExtent(H5DataSetId dataSet, long[] extent) =>
            Native.Check(Native.H5Dset_extent(dataSet.Id, Native.Dims(extent)), "H5Dset_extent");
        public static H5DataSpaceId getSpace(H5DataSetId dataSet) =>
            new H5DataSpaceId(Native.Check(Native.H5Dget_space(dataSet.Id), "H5Dget_space"));
        public static void close(H5DataSetId dataSet) => Native.Check(Native.H5Dclose(dataSet.Id), "H5Dclose");
    }

    public static class H5S
    {
        public enum H5SClass { SCALAR = 0 }
        public enum SelectOperator { SET = 0 }

        public static H5DataSpaceId create(H5SClass cls) =>
            new H5DataSpaceId(Native.Check(Native.H5Screate((int)cls), "H5Screate"));
        public static H5DataSpaceId create_simple(int rank, long[] dims) => create_simple(rank, dims, null);
        /// <summary>A maximum dimension of -1 is unlimited.</summary>
        public static H5DataSpaceId create_simple(int rank, long[] dims, long[] maxDims) =>
            new H5DataSpaceId(Native.Check(Native.H5Screate_simple(rank, Native.Dims(dims), Native.Dims(maxDims)), "H5Screate_simple"));

        public static int getSimpleExtentNDims(H5DataSpaceId space)
        {
            var rank = Native.H5Sget_simple_extent_ndims(space.Id);
            Native.Check(rank, "H5Sget_simple_extent_ndims");
            return rank;
        }

        public static long[] getSimpleExtentDims(H5DataSpaceId space)
        {
            var dims = new ulong[getSimpleExtentNDims(space)];
            Native.Check(Native.H5Sget_simple_extent_dims(space.Id, dims, null), "H5Sget_simple_extent_dims");
            return Array.ConvertAll(dims, d => (long)d);
        }

        public static void selectHyperslab(H5DataSpaceId space, SelectOperator op, long[] start, long[] count) =>
            Native.Check(Native.H5Sselect_hyperslab(space.Id, (int)op, Native.Dims(start), null, Native.Dims(count), null), "H5Sselect_hyperslab");
        public static void close(H5DataSpaceId space) => Native.Check(Native.H5Sclose(space.Id), "H5Sclose");
    }

    public static class H5T
    {
        public enum H5Type { NATIVE_SHORT, NATIVE_INT, NATIVE_UINT, NATIVE_LONG, NATIVE_LLONG, NATIVE_DOUBLE, C_S1 }
        public enum CreateClass { STRING = 3, COMPOUND = 6 }
        public enum CharSet { ASCII = 0, UTF8 = 1 }

        public static H5DataTypeId copy(H5Type type) =>
            new H5DataTypeId(Native.Check(Native.H5Tcopy(Native.Type(type)), "H5Tcopy"));
        /// <summary>A size of -1 is variable (H5T_VARIABLE).</summary>
        public static H5DataTypeId create(CreateClass cls, int size) =>
            new H5DataTypeId(Native.Check(Native.H5Tcreate((int)cls, size < 0 ? nuint.MaxValue : (nuint)size), "H5Tcreate"));

        public static int getSize(H5DataTypeId type) => getSize(type.Id);
        public static int getSize(H5Type type) => getSize(Native.Type(type));
        static int getSize(long type)
        {
            var size = (long)Native.H5Tget_size(type);
            if (size == 0) throw new HDFException("H5Tget_size failed");
            return (int)size;
        }

        public static void insert(H5DataTypeId compound, string name, int offset, H5DataTypeId member) =>
            Native.Check(Native.H5Tinsert(compound.Id, name, (nuint)offset, member.Id), "H5Tinsert");
        public static void insert(H5DataTypeId compound, string name, int offset, H5Type member) =>
            Native.Check(Native.H5Tinsert(compound.Id, name, (nuint)offset, Native.Type(member)), "H5Tinsert");
        public static void setSize(H5DataTypeId type, int size) =>
            Native.Check(Native.H5Tset_size(type.Id, (nuint)size), "H5Tset_size");

        public static CharSet get_cset(H5DataTypeId type)
        {
            var cset = Native.H5Tget_cset(type.Id);
            Native.Check(cset, "H5Tget_cset");
            return (CharSet)cset;
        }

        public static void close(H5DataTypeId type) => Native.Check(Native.H5Tclose(type.Id), "H5Tclose");
    }

    public static class H5A
    {
        public static H5AttributeId create(H5ObjectWithAttributes obj, string name, H5DataTypeId type, H5DataSpaceId space) =>
            new H5AttributeId(Native.Check(Native.H5Acreate2(obj.Id, name, type.Id, space.Id, 0, 0), "H5Acreate2"));
        public static H5AttributeId open(H5ObjectWithAttributes obj, string name) =>
            new H5AttributeId(Native.Check(Native.H5Aopen(obj.Id, name, 0), "H5Aopen"));
        public static void write<T>(H5AttributeId attr, H5DataTypeId memType, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Awrite(attr.Id, memType.Id, p), "H5Awrite");
        public static void read<T>(H5AttributeId attr, H5DataTypeId memType, H5Array<T> data) =>
            Native.Pinned(data, p => Native.H5Aread(attr.Id, memType.Id, p), "H5Aread");
        public static H5DataTypeId getType(H5AttributeId attr) =>
            new H5DataTypeId(Native.Check(Native.H5Aget_type(attr.Id), "H5Aget_type"));
        public static H5DataSpaceId getSpace(H5AttributeId attr) =>
            new H5DataSpaceId(Native.Check(Native.H5Aget_space(attr.Id), "H5Aget_space"));

        /// <summary>The attribute's data size in bytes (H5A_info_t.data_size).</summary>
        public static long getInfo(H5AttributeId attr)
        {
            var info = new byte[24];
            Native.Check(Native.H5Aget_info(attr.Id, info), "H5Aget_info");
            return BitConverter.ToInt64(info, 16);
        }

        public static void close(H5AttributeId attr) => Native.Check(Native.H5Aclose(attr.Id), "H5Aclose");
    }

    public static class H5P
    {
        public enum PropertyListClass { DATASET_CREATE }
        public enum Template : long { DEFAULT = 0 }

        /// <summary>
        /// The class argument is never read: every list is made from the dataset-creation class.
        /// That is the only member PropertyListClass has here, where HDF5DotNet maps each class it
        /// offers.
        /// </summary>
        public static H5PropertyListId create(PropertyListClass cls) =>
            new H5PropertyListId(Native.Check(Native.H5Pcreate(Native.DATASET_CREATE), "H5Pcreate"));
        public static void setChunk(H5PropertyListId plist, long[] dims) =>
            Native.Check(Native.H5Pset_chunk(plist.Id, dims.Length, Native.Dims(dims)), "H5Pset_chunk");
        public static void setShuffle(H5PropertyListId plist) => Native.Check(Native.H5Pset_shuffle(plist.Id), "H5Pset_shuffle");
        public static void setDeflate(H5PropertyListId plist, int level) =>
            Native.Check(Native.H5Pset_deflate(plist.Id, (uint)level), "H5Pset_deflate");
        public static void close(H5PropertyListId plist) => Native.Check(Native.H5Pclose(plist.Id), "H5Pclose");
    }
}
