using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace TorvaDex.HDF5
{
    /// <summary>
    ///     Contains static methods to handle H5Objects directly.
    /// </summary>
    public static class H5Utils
    {
        /// <summary>
        ///     Maps fully qualified .NET type names to H5 types.
        /// </summary>
        /// <param name="fullClrTypeName"></param>
        /// <returns></returns>
        public static H5T.H5Type? MapClrTypeToH5Type(string fullClrTypeName)
        {
            // Only these five types are mapped; any other type returns null and each caller
            // handles that in its own way.
            switch (fullClrTypeName)
            {
                case "System.Int16":
                    return H5T.H5Type.NATIVE_SHORT;
                case "System.Int32":
                    return H5T.H5Type.NATIVE_INT;
                case "System.Int64":
                    return H5T.H5Type.NATIVE_LLONG;
                case "System.Double":
                    return H5T.H5Type.NATIVE_DOUBLE;
                case "System.String":
                    return H5T.H5Type.C_S1;
                default:
                    return null;
            }
        }
        public static void WriteStringAttribute(H5ObjectWithAttributes attrObjId, string attrName, string attrValue)
        {
            // Scalar fixed-length string attribute; its size is set to the exact byte count, so no
            // terminating zero is stored.
            var typeId = H5T.copy(H5T.H5Type.C_S1);
            var spaceId = H5S.create(H5S.H5SClass.SCALAR);

            H5AttributeId id;
            // For a null or empty value the attribute is created with the default string size and
            // nothing is written, so it still exists but holds no written text.
            if (string.IsNullOrEmpty(attrValue))
            {
                id = H5A.create(attrObjId, attrName, typeId, spaceId);                
            }
            else
            {
                // Non-ASCII characters become '?' under ASCII encoding, so only ASCII text
                // survives a round trip.
                var attrBytes = Encoding.ASCII.GetBytes(attrValue);
                var length = attrBytes.Length;
                H5T.setSize(typeId, length);
                id = H5A.create(attrObjId, attrName, typeId, spaceId);
                H5A.write<byte>(id, typeId, new H5Array<byte>(attrBytes));
            }

            H5A.close(id);
            H5T.close(typeId);
            H5S.close(spaceId);
        }

        public static string ReadStringAttribute(H5ObjectWithAttributes attrObjId, string attrName)
        {
            var id = H5A.open(attrObjId, attrName);
            // The stored size decides the buffer length, so padding bytes in the attribute come
            // back as part of the string.
            var type = H5A.getType(id);
            var length = H5T.getSize(type);
            var cSet = H5T.get_cset(type);
            var data = new byte[length];

            string value = null;
            H5A.read<byte>(id, type, new H5Array<Byte>(data));
            if (cSet == H5T.CharSet.ASCII)
            {
                value = Encoding.ASCII.GetString(data);
            }
            else if (cSet == H5T.CharSet.UTF8)
            {
                value = Encoding.UTF8.GetString(data);
            }
            else
            {
                // Type and attribute handles stay open when this exception is thrown.
                throw new IOException("String encoding (character set) is not supported!!!");
            }

            H5T.close(type);
            H5A.close(id);
            return value;
        }

        /// <summary>
        ///     Writes the attributes group.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="attrObjId">the target .h5 file group id.</param>
        /// <param name="attrName">the attribute name..</param>
        /// <param name="Attr">the attribute value array representation.</param>
        public static void WriteAttributesGroup<T>(H5ObjectWithAttributes attrObjId, string attrName, T[] Attr)
        {
            // The runtime element type is used rather than T, so its full name decides the
            // mapping.
            var type = Attr.GetType().GetElementType();
            var h5Type = MapClrTypeToH5Type(type.FullName);

            // Unmapped element types are skipped without writing anything and without any error.
            if (!h5Type.HasValue)
            {
                return;
            }

            H5DataSpaceId spaceId;
            // A single element is stored as a scalar; an array of length 2 or more gets a
            // one-dimensional space of that length.
            if (Attr.Length == 1)
            {
                spaceId = H5S.create(H5S.H5SClass.SCALAR);
            }
            else
            {
                spaceId = H5S.create_simple(1, new[] { (long)Attr.Length });
            }
            var typeId = H5T.copy(h5Type.Value);

            // Every string is written, each padded with zeros to the size of the longest one.
            if (type.FullName == "System.String")
            {
                // The size comes from the character count, which equals the ASCII byte count, e.g.
                // {"abc", "d"} gives 3 and the bytes "abcd\0\0".
                var length = Attr.Max(a => a.ToString().Length);
                var attrBytes = new byte[length * Attr.Length];
                for (int i = 0; i < Attr.Length; i++)
                    Encoding.ASCII.GetBytes(Attr[i].ToString(), 0, Attr[i].ToString().Length, attrBytes, i * length);
                H5T.close(typeId);
                typeId = H5T.copy(H5T.H5Type.C_S1);
                H5T.setSize(typeId, length);
                var id = H5A.create(attrObjId, attrName, typeId, spaceId);
                H5A.write<byte>(id, typeId, new H5Array<byte>(attrBytes));
                H5A.close(id);
            }
            else
            {
                var id = H5A.create(attrObjId, attrName, typeId, spaceId);
                H5A.write<T>(id, typeId, new H5Array<T>(Attr));
                H5A.close(id);
            }

            H5T.close(typeId);
            H5S.close(spaceId);
        }

        /// <summary>
        ///     Reads the attributes group.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="attrObjId">the source .h5 file group id.</param>
        /// <param name="attrName">the attribute name.</param>
        /// <returns>the attribute value array representation.</returns>
        public static T[] ReadAttributesGroup<T>(H5ObjectWithAttributes attrObjId, string attrName)
        {
            var id = H5A.open(attrObjId, attrName);
            var memtype = H5A.getType(id);
            var spaceId = H5A.getSpace(id);
            var info = H5A.getInfo(id);
            var dims = H5S.getSimpleExtentDims(spaceId);

            // Element count is the product of all dims, e.g. {3,4} gives 12; a scalar attribute
            // returns no dims and gives 1.
            var attrVal = new T[dims.Aggregate(1L, (long x, long y) => x * y)];

            H5A.read<T>(id, memtype, new H5Array<T>(attrVal));
            H5S.close(spaceId);
            H5T.close(memtype);
            H5A.close(id);

            return attrVal;
        }

        public static void WriteArray<T>(H5GroupId groupId, string dataLabel, long[] dimensions, T[] dataArray)
        {
            var spaceId = H5S.create_simple(dimensions.Length, dimensions);
            // Unsigned int is the fallback when the element type has no mapping.
            var typeId = H5T.copy(H5T.H5Type.NATIVE_UINT);

            H5T.H5Type? h5Type = MapClrTypeToH5Type(dataArray.GetType().GetElementType().FullName);

            if (h5Type.HasValue)
            {
                H5T.close(typeId);
                typeId = H5T.copy(h5Type.Value);
            }

            var datasetId = H5D.create(groupId, dataLabel, typeId, spaceId);

            H5D.write<T>(datasetId, typeId, new H5Array<T>(dataArray));

            H5D.close(datasetId);
            H5T.close(typeId);
            H5S.close(spaceId);
        }

        public static Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId> OpenDataSpace<T>(H5GroupId groupId, string dataLabel, long[] dimensions, T[] dataArray, bool compressData = true)
        {
            // Only the second dimension is unlimited, so dimensions must have exactly two entries;
            // the chunk equals the initial extent.
            long[] maxDims = new long[] { dimensions[0], -1 }; // -1 signifies unlimited dimension

            var spaceId = H5S.create_simple(dimensions.Length, dimensions, maxDims);
            var typeId = H5T.copy(H5T.H5Type.NATIVE_UINT);

            H5T.H5Type? h5Type = MapClrTypeToH5Type(dataArray.GetType().GetElementType().FullName);

            if (h5Type.HasValue)
            {
                H5T.close(typeId);
                typeId = H5T.copy(h5Type.Value);
            }

            // Chunking is needed both for compression and for an unlimited dimension.
            var prop = H5P.create(H5P.PropertyListClass.DATASET_CREATE); // properties of the data set - chunking for compression
            H5P.setChunk(prop, dimensions);

            if (compressData)
            {
                // Shuffle goes before deflate so that bytes are regrouped before they are
                // compressed.
                H5P.setShuffle(prop);
                H5P.setDeflate(prop, 9);
            }

            var defPropId = new H5PropertyListId(H5P.Template.DEFAULT); // for all other properties take the template

            var datasetId = H5D.create(groupId, dataLabel, typeId, spaceId, defPropId, prop, defPropId);
            H5P.close(prop);

            // write all data
            H5D.write<T>(datasetId, typeId, new H5Array<T>(dataArray));

            // The returned handles stay open; the caller passes them to ExtendDataSpace and
            // finally to CloseDataSpace.
            return new Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId>(datasetId, typeId, spaceId);
        }

        public static Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId> ExtendDataSpace<T>(Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId> dataSetTuple, long[] extDims, T[] dataArray)
        {
            // read dims from existing dataSpace
            long[] dims = H5S.getSimpleExtentDims(dataSetTuple.Item3);
            H5S.close(dataSetTuple.Item3);

            // The dataspace must be fetched again after setExtent, because the old one still has
            // the old extent.
            H5D.setExtent(dataSetTuple.Item1, extDims);
            var fSpaceId = H5D.getSpace(dataSetTuple.Item1);

            dataSetTuple = new Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId>(dataSetTuple.Item1, dataSetTuple.Item2, fSpaceId);

            // Writes an 8 x 100 block starting at the old column count, so dataArray must hold 800
            // elements and extDims must add at least 100 columns.
            H5S.selectHyperslab(fSpaceId, H5S.SelectOperator.SET, new long[] { 0, dims[1] }, new long[] { 8, 100 }); // write at column "dim"        

            var mSpaceId = H5S.create_simple(2, new long[] { 8, 100 });
            H5S.selectHyperslab(mSpaceId, H5S.SelectOperator.SET, new long[2], new long[] { 8, 100 });

            H5D.write<T>(dataSetTuple.Item1, dataSetTuple.Item2, mSpaceId, fSpaceId, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(dataArray));
            H5S.close(mSpaceId);

            return dataSetTuple;
        }

        public static void CloseDataSpace(Tuple<H5DataSetId, H5DataTypeId, H5DataSpaceId> dataSetTuple)
        {
            H5D.close(dataSetTuple.Item1);
            H5T.close(dataSetTuple.Item2);
            H5S.close(dataSetTuple.Item3);
        }


        /// <summary>
        /// Writes an array with given dimensions into a .hdf5 dataset.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="groupId"></param>
        /// <param name="dataLabel"></param>
        /// <param name="dimensions"></param>
        /// <param name="dataArray"></param>
        /// <param name="extendableDimension"></param>
        /// <param name="addAttributes"></param>
        /// <param name="compressionLevel">shuffling and deflate compression are used if greater than -1.</param>
        /// <param name="chunkSize">if 0: not chunked, else chunked with chunkSize.</param>
        public static void WriteArray<T>(H5GroupId groupId, string dataLabel, long[] dimensions, T[] dataArray, int compressionLevel, long chunkSize, int extendableDimension = 1, 
            Action<H5ObjectWithAttributes> addAttributes = null)
        {
            // maximally expandable is '1'
            H5DataSpaceId spaceId = null;
            // Only the values 0 and 1 are handled; any other value leaves spaceId null and dataset
            // creation fails. Without chunks the space cannot grow, so it keeps its dimensions.
            if (chunkSize <= 0)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions);
            }
            else if (extendableDimension == 1)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions, new long[] {dimensions[0], -1});
            }
            else if (extendableDimension == 0)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions, new long[] { -1, dimensions[1] });
            }
            

            var typeId = H5T.copy(H5T.H5Type.NATIVE_UINT);

            H5T.H5Type? h5Type = MapClrTypeToH5Type(dataArray.GetType().GetElementType().FullName);

            if (h5Type.HasValue)
            {
                H5T.close(typeId);
                typeId = H5T.copy(h5Type.Value);
            }

            var prop = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // properties of the data set - chunking for compression
            if (chunkSize > 0) {
                // The chunk spans the whole fixed dimension and chunkSize along the one that can
                // grow, e.g. dims {8,1000} with chunkSize 128 gives chunks {8,128}.
                if (extendableDimension == 1) {
                    H5P.setChunk(prop, new[] { dimensions[0], chunkSize });
                } else if (extendableDimension == 0) {
                    H5P.setChunk(prop, new[] { chunkSize, dimensions[1] });
                }

                //setup filter pipeline if necessary                        
                if (compressionLevel > -1) {
                    H5P.setShuffle(prop);
                    H5P.setDeflate(prop, compressionLevel);
                }
            }

            var defPropId = new H5PropertyListId(H5P.Template.DEFAULT);

            var datasetId = H5D.create(groupId,
                dataLabel, typeId, spaceId,
                defPropId,
                prop, defPropId);
            H5P.close(prop);

            // write all data
            H5D.write<T>(datasetId, typeId, new H5Array<T>(dataArray));

            //attributes
            if (addAttributes != null)
            {
                // Attributes are attached while the dataset handle is still open.
                addAttributes(datasetId);
            }

            H5D.close(datasetId);
            H5T.close(typeId);
            H5S.close(spaceId);
        }



        /// <summary>
        /// Writes an array with given dimensions into a .hdf5 dataset.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="groupId"></param>
        /// <param name="dataLabel"></param>
        /// <param name="dimensions"></param>
        /// <param name="dataArray"></param>
        /// <param name="extendableDimension"></param>
        /// <param name="addAttributes"></param>
        /// <param name="filterPipeline"></param>
        /// <param name="chunkSize"></param>
        public static void WriteArray<T>(H5GroupId groupId, string dataLabel, long[] dimensions, T[] dataArray,
            Dictionary<H5Filter.TypeId, H5Filter> filterPipeline, long chunkSize, int extendableDimension = 1,
            Action<H5ObjectWithAttributes> addAttributes = null)
        {
            // maximally expandable is '1'
            H5DataSpaceId spaceId = null;
            if (chunkSize <= 0)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions);
            }
            else if (extendableDimension == 1)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions, new long[] { dimensions[0], -1 });
            }
            else if (extendableDimension == 0)
            {
                spaceId = H5S.create_simple(dimensions.Length, dimensions, new long[] { -1, dimensions[1] });
            }


            var typeId = H5T.copy(H5T.H5Type.NATIVE_UINT);

            H5T.H5Type? h5Type = MapClrTypeToH5Type(dataArray.GetType().GetElementType().FullName);

            if (h5Type.HasValue)
            {
                H5T.close(typeId);
                typeId = H5T.copy(h5Type.Value);
            }

            var prop = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // properties of the data set - chunking for compression
            if (chunkSize > 0)
            {
                if (extendableDimension == 1)
                {
                    H5P.setChunk(prop, new[] { dimensions[0], chunkSize });
                }
                else if (extendableDimension == 0)
                {
                    H5P.setChunk(prop, new[] { chunkSize, dimensions[1] });
                }

                //setup filter pipeline if necessary                        
                if (filterPipeline.ContainsKey(H5Filter.TypeId.SHUFFLING))
                {
                    H5P.setShuffle(prop);
                }

                if (filterPipeline.ContainsKey(H5Filter.TypeId.GZIP))
                {
                    var filter = (GzipFilter) filterPipeline[H5Filter.TypeId.GZIP];
                    H5P.setDeflate(prop, filter.CompressionLevel);
                }
            }

            var defPropId = new H5PropertyListId(H5P.Template.DEFAULT);

            var datasetId = H5D.create(groupId,
                dataLabel, typeId, spaceId,
                defPropId,
                prop, defPropId);
            H5P.close(prop);

            // write all data
            H5D.write<T>(datasetId, typeId, new H5Array<T>(dataArray));

            //attributes
            if (addAttributes != null)
            {
                addAttributes(datasetId);
            }

            H5D.close(datasetId);
            H5T.close(typeId);
            H5S.close(spaceId);
        }

        /// <summary>
        /// Test method to add a linear array in a .hdf5 file as regular 2-dimensional slabbed array.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="dataLength"></param>
        /// <param name="slabSize"></param>
        public static void SaveLinearWithSlabbingForward(H5GroupId groupId, int dataLength, int slabSize)
        {
            //Buffer allocation:
            var dataBuffer = new int[2 * slabSize];

            // two lines to fill the buffer: each line holds the values 0 .. slabSize - 1
            for (var i = 0; i < slabSize; i++)
                dataBuffer[i] = i;

            // The second line repeats 0 .. slabSize - 1.
            for (var i = slabSize; i < 2 * slabSize; i++)
                dataBuffer[i] = i - slabSize;

            var typeId = H5T.copy(H5T.H5Type.NATIVE_INT);
            var dataSetGroupId = H5G.create(groupId, "/TestData");

            // Data file space has two lines of dataLength length, chunked in slabSize columns
            long[] dims = new long[2];
            dims[0] = 2;
            dims[1] = dataLength;
            var spaceId = H5S.create_simple(2, dims);

            var defPropIdDSet = new H5PropertyListId(H5P.Template.DEFAULT);

            var prop = H5P.create(H5P.PropertyListClass.DATASET_CREATE); // properties of the data set - chunking for compression
            H5P.setChunk(prop, new[] { 2L, slabSize });
            H5P.setShuffle(prop);
            H5P.setDeflate(prop, 9);

            var datasetId = H5D.create(dataSetGroupId,
                "Img", typeId, spaceId,
                defPropIdDSet,
                prop, defPropIdDSet);

            // initial Buffer and dataspace - dimension setup
            long[] dims_out = new long[2];
            dims_out[0] = 2;
            dims_out[1] = slabSize;

            var memspace = H5S.create_simple(2, dims_out);

            var offset = new long[2];
            var offset_out = new long[2];
            var count_out = new long[2];
            var count = new long[2];
            count_out[0] = 2;
            count_out[1] = slabSize;

            count[0] = 2;
            count[1] = slabSize;

            offset_out[0] = 0;
            offset_out[1] = 0;

            // Write loop
            offset[0] = 0; // start always in the first line - we write into the datafile 
            // If dataLength is not a multiple of slabSize, the last selection runs past the file
            // extent and the write fails.
            for (var lw = 0; lw < dataLength; lw += slabSize)
            {
                offset[1] = lw; // the column offset in the file advances by slabSize
                H5S.selectHyperslab(memspace, H5S.SelectOperator.SET, offset_out, count_out);
                H5S.selectHyperslab(spaceId, H5S.SelectOperator.SET, offset, count);

                // The memory type is unsigned int, but the file type is int.
                H5D.write<int>(datasetId, new H5DataTypeId(H5T.H5Type.NATIVE_UINT), memspace, spaceId,
                    new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<int>(dataBuffer));
            }

            H5S.close(spaceId);
            H5S.close(memspace);
            // The type and group handles are left open.
            H5D.close(datasetId);
        }




        /// <summary>
        /// based on guidelines of h5py (https://docs.h5py.org/en/stable/high/dataset.html)
        /// height, width: 250-500 KB: dataset should be compressed.
        /// width: 256-1000 KB: in general, 16-128kB is a good size.
        /// use chunk size of 1024
        /// </summary>
        /// <param name="fixedDimensions"></param>
        /// <param name="lastChunkedDimension"></param>
        /// <param name="elementSizeInBytes"></param>
        /// <returns></returns>
        public static int EstimateOptimalChunkSizeH5Py(long[] fixedDimensions, long lastChunkedDimension, int elementSizeInBytes)
        {
            // calculate the size of the fixed dimensions
            long fixedChunkSize = fixedDimensions.Aggregate((long x, long y) => x * y) * elementSizeInBytes;

            // calculate target chunk size
            long totalToChunkSize = fixedChunkSize * lastChunkedDimension;
            double candidateChunkSize = lastChunkedDimension;
            // Target grows by a factor of 2 for every factor of 10 in total size relative to
            // ChunkMax, then is clamped to 8 KiB .. 1 MiB.
            double targetChunkSize = ChunkBase * Math.Pow(2, Math.Log10((double)totalToChunkSize / ChunkMax));

            if (ChunkMax < targetChunkSize)
            {
                targetChunkSize = ChunkMax;
            }
            else if (targetChunkSize < ChunkMin)
            {
                targetChunkSize = ChunkMin;
            }

            // if the whole data is smaller than the target chunk size, take the target chunk size
            var chunkSize = fixedChunkSize * candidateChunkSize;
            // Data smaller than the target gets a step count rounded up so that one chunk reaches
            // the target, which can be larger than lastChunkedDimension.
            if (chunkSize < targetChunkSize)
            {
                return (int)Math.Ceiling(targetChunkSize / fixedChunkSize);
            }

            // shrink the candidate chunk size by a factor of 2 until it is close to the target chunk size
            while (1d < candidateChunkSize && !(chunkSize < targetChunkSize) &&
                (!(Math.Abs(chunkSize - targetChunkSize) / targetChunkSize < 0.5) || !(chunkSize < ChunkMax)))
            {
                candidateChunkSize = Math.Ceiling(candidateChunkSize / 2d);
                chunkSize = fixedChunkSize * candidateChunkSize;
            }

            return (int)candidateChunkSize;
        }

        private static int ChunkBase = 16 * 1024;
        private static int ChunkMin = 8 * 1024;
        private static int ChunkMax = 1024 * 1024;
        private static int MB = 1024 * 1024; // size of a one mebibyte in bytes

        /// <summary>
        /// Chooses a chunk size similar to the algorithm using on PyTables (Python).
        /// https://github.com/PyTables/PyTables/blob/v3.6.1/tables/file.py (line 2350)
        /// </summary>
        /// <param name="fixedDimensions"></param>
        /// <param name="lastChunkedDimension"></param>
        /// <param name="elementSizeInBytes"></param>
        /// <returns></returns>
        public static int EstimateOptimalChunkSizePyTables(long[] fixedDimensions, long lastChunkedDimension, int elementSizeInBytes)
        {
            // calculate the size of the fixed dimensions
            long fixedChunkSize = fixedDimensions.Aggregate((long x, long y) => x * y) * elementSizeInBytes;

            // calculate target chunk size
            double fixedSizeInMB = (double)fixedChunkSize / MB;
            double takenDataSizeMB = lastChunkedDimension * fixedSizeInMB;

            // Total size is clamped to 1 MB .. 10^7 MB before the decade is taken.
            if (takenDataSizeMB < 1)
            {
                takenDataSizeMB = 1; // practically lower bound
            }
            else if(takenDataSizeMB > 10000000)
            {
                takenDataSizeMB = 10000000; // practically upper bound
            }

            int magnitudeTakenDataSizeMBinTenExponent = (int)Math.Floor(Math.Log10(takenDataSizeMB));
            double valueTDSinMBTo10 = Math.Pow(10, magnitudeTakenDataSizeMBinTenExponent);

            // A decade of 10^k MB gives 8 KiB * 2^k, times 8, divided by the fixed row bytes, e.g.
            // 100 MB and 64 B rows gives 32768*8/64 = 4096. The product overflows int for large k.
            int chunkSizePyTables = calcChunkSize(valueTDSinMBTo10) * 8 / (int)fixedChunkSize;

            // Rows larger than the chunk budget give 0 from integer division, so at least one step
            // is returned.
            if(chunkSizePyTables == 0)
            {
                chunkSizePyTables = 1;
            }

            return chunkSizePyTables;
        }


        private static int calcChunkSize(double expectedDataSetSizeMB)
        {
            // Takes log10 of an exact power of ten, so the result is 2^k whole; Floor only guards
            // against rounding.
            return 8 * 1024 * (int)Math.Floor(Math.Pow(2, Math.Log10(expectedDataSetSizeMB)));
        }
    }
}
