// Stand-in for HDF5DotNet: the libhdf5 1.10 entry points (Debian libhdf5-103-1) that its members hand on to.
using System;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    internal static class Native
    {
        const string Lib = "libhdf5_serial.so.103";
        internal static readonly long NATIVE_SHORT, NATIVE_INT, NATIVE_UINT, NATIVE_LLONG, NATIVE_DOUBLE, C_S1, DATASET_CREATE;

        static Native()
        {
            H5open();
            H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero); // no error stack on stderr: failures become HDFException
            var lib = NativeLibrary.Load(Lib, typeof(Native).Assembly, null);
            Func<string, long> global = name => Marshal.ReadInt64(NativeLibrary.GetExport(lib, name));
            NATIVE_SHORT = global("H5T_NATIVE_SHORT_g");
            NATIVE_INT = global("H5T_NATIVE_INT_g");
            NATIVE_UINT = global("H5T_NATIVE_UINT_g");
            NATIVE_LLONG = global("H5T_NATIVE_LLONG_g");
            NATIVE_DOUBLE = global("H5T_NATIVE_DOUBLE_g");
            C_S1 = global("H5T_C_S1_g");
            DATASET_CREATE = global("H5P_CLS_DATASET_CREATE_ID_g");
        }

        internal static long Type(H5T.H5Type t)
        {
            switch (t)
            {
                case H5T.H5Type.NATIVE_SHORT: return NATIVE_SHORT;
                case H5T.H5Type.NATIVE_INT: return NATIVE_INT;
                case H5T.H5Type.NATIVE_UINT: return NATIVE_UINT;
                case H5T.H5Type.NATIVE_LONG: // fixed at 64 bits, as the C# long fields written into it
                case H5T.H5Type.NATIVE_LLONG: return NATIVE_LLONG;
                case H5T.H5Type.NATIVE_DOUBLE: return NATIVE_DOUBLE;
                default: return C_S1;
            }
        }

        /// <summary>
        /// A failure, meaning a negative id or status, is always thrown as a plain HDFException
        /// whose message names the function. HDF5DotNet throws a subclass of HDFException for each
        /// function (H5DreadException and the like), so a catch for one of those subclasses will
        /// not see these failures, while a catch for HDFException still does.
        /// </summary>
        internal static long Check(long id, string function)
        {
            if (id < 0) throw new HDFException(function + " failed");
            return id;
        }

        internal static void Check(int result, string function) => Check((long)result, function);

        internal static ulong[] Dims(long[] dims)
        {
            if (dims == null) return null;
            var r = new ulong[dims.Length];
            for (var i = 0; i < dims.Length; i++) r[i] = unchecked((ulong)dims[i]); // -1 is H5S_UNLIMITED
            return r;
        }

        internal static void Pinned<T>(H5Array<T> array, Func<IntPtr, int> call, string function)
        {
            var handle = GCHandle.Alloc(array.Data, GCHandleType.Pinned);
            try { Check(call(handle.AddrOfPinnedObject()), function); }
            finally { handle.Free(); }
        }

        [DllImport(Lib)] internal static extern int H5open();
        [DllImport(Lib)] internal static extern int H5Eset_auto2(long estack, IntPtr func, IntPtr data);
        [DllImport(Lib)] internal static extern long H5Fcreate(string name, uint flags, long fcpl, long fapl);
        [DllImport(Lib)] internal static extern long H5Fopen(string name, uint flags, long fapl);
        [DllImport(Lib)] internal static extern int H5Fclose(long file);
        [DllImport(Lib)] internal static extern long H5Gcreate2(long loc, string name, long lcpl, long gcpl, long gapl);
        [DllImport(Lib)] internal static extern long H5Gopen2(long loc, string name, long gapl);
        [DllImport(Lib)] internal static extern int H5Gclose(long group);
        [DllImport(Lib)] internal static extern long H5Dcreate2(long loc, string name, long type, long space, long lcpl, long dcpl, long dapl);
        [DllImport(Lib)] internal static extern long H5Dopen2(long loc, string name, long dapl);
        [DllImport(Lib)] internal static extern int H5Dwrite(long dset, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(Lib)] internal static extern int H5Dread(long dset, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(Lib)] internal static extern int H5Dset_extent(long dset, ulong[] size);
        [DllImport(Lib)] internal static extern long H5Dget_space(long dset);
        [DllImport(Lib)] internal static extern int H5Dclose(long dset);
        [DllImport(Lib)] internal static extern long H5Screate(int type);
        [DllImport(Lib)] internal static extern long H5Screate_simple(int rank, ulong[] dims, ulong[] maxdims);
        [DllImport(Lib)] internal static extern int H5Sget_simple_extent_ndims(long space);
        [DllImport(Lib)] internal static extern int H5Sget_simple_extent_dims(long space, ulong[] dims, ulong[] maxdims);
        [DllImport(Lib)] internal static extern int H5Sselect_hyperslab(long space, int op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
        [DllImport(Lib)] internal static extern int H5Sclose(long space);
        [DllImport(Lib)] internal static extern long H5Tcopy(long type);
        [DllImport(Lib)] internal static extern long H5Tcreate(int cls, nuint size);
        [DllImport(Lib)] internal static extern nuint H5Tget_size(long type);
        [DllImport(Lib)] internal static extern int H5Tinsert(long type, string name, nuint offset, long member);
        [DllImport(Lib)] internal static extern int H5Tset_size(long type, nuint size);
        [DllImport(Lib)] internal static extern int H5Tget_cset(long type);
        [DllImport(Lib)] internal static extern int H5Tclose(long type);
        [DllImport(Lib)] internal static extern long H5Acreate2(long obj, string name, long type, long space, long acpl, long aapl);
        [DllImport(Lib)] internal static extern long H5Aopen(long obj, string name, long aapl);
        [DllImport(Lib)] internal static extern int H5Awrite(long attr, long memType, IntPtr buf);
        [DllImport(Lib)] internal static extern int H5Aread(long attr, long memType, IntPtr buf);
        [DllImport(Lib)] internal static extern long H5Aget_type(long attr);
        [DllImport(Lib)] internal static extern long H5Aget_space(long attr);
        [DllImport(Lib)] internal static extern int H5Aget_info(long attr, byte[] info);
        [DllImport(Lib)] internal static extern int H5Aclose(long attr);
        [DllImport(Lib)] internal static extern long H5Pcreate(long cls);
        [DllImport(Lib)] internal static extern int H5Pset_chunk(long plist, int rank, ulong[] dims);
        [DllImport(Lib)] internal static extern int H5Pset_shuffle(long plist);
        [DllImport(Lib)] internal static extern int H5Pset_deflate(long plist, uint level);
        [DllImport(Lib)] internal static extern int H5Pclose(long plist);
    }
}
