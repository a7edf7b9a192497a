using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HDF5DotNet;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Class to handle Hyperslab 1 dimension datasets
    /// Data will be written in buffers to file if block has reached its full dimension or it was flushed manually
    /// The datastructure in the file is the exact intersection of the buffer - the memory and file dataspaces are identical
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Hyperslab1DimDataSet<T> : HyperslabDataSetBase<T>
    {
        /// <summary>
        /// Number of dimensions of the hyperslab dataset
        /// </summary>
        public override int RANK => 2;

        /// <summary>
        /// The length of the slab
        /// </summary>
        public long Length => dimMem[1];

        /// <summary>
        /// Instantiation of a hyperslab 1dim dataset
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="dataSetName"></param>
        /// <param name="lengthSlab">the length of the slab</param>
        /// <param name="chunkSize">dimension of hyperslab chunk size inside the file</param>
        /// <param name="filterPipeline">filters used for writing the dataset</param>
        public Hyperslab1DimDataSet(H5GroupId groupId, string dataSetName, long lengthSlab, long chunkSize, Dictionary<H5Filter.TypeId, 
            H5Filter> filterPipeline) : base(filterPipeline)
        {
            dataBuffer = new T[lengthSlab];
            // assign the internal dimensions of the slab
            dimMem[0] = 1;
            dimMem[1] = lengthSlab;

            // create a memSize in according to the dimensions
            mSpaceID = H5S.create_simple(RANK, dimMem);

            // choose h5 data type which corresponds to clr type
            typeID = GetH5DataTypeIdOfArray(dataBuffer);

            this.groupId = groupId;

            // dimensions of file - maximal in the first dimension
            long[] extDimsFile = new long[RANK];
            extDimsFile[0] = 1;
            extDimsFile[1] = lengthSlab;

            // creation of the file space 1st parameter for given dimensions, 2nd parameter for maximum
            fSpaceID = H5S.create_simple(RANK, extDimsFile, new long[] { extDimsFile[0], -1 });

            // properties for chunking of the file space
            var prop = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // chunkSize must be positive and is independent of the slab length.
            H5P.setChunk(prop, new[] { 1L, chunkSize });

            //setup filter pipeline if necessary                        
            if(FilterPipeline.ContainsKey(H5Filter.TypeId.SHUFFLING))
            {
                H5P.setShuffle(prop);
            }            

            if (FilterPipeline.ContainsKey(H5Filter.TypeId.GZIP))
            {
                // The cast assumes the GZIP key always maps to a GzipFilter.
                var filter = (GzipFilter) filterPipeline[H5Filter.TypeId.GZIP];
                H5P.setDeflate(prop, filter.CompressionLevel);
            }

            var defPropId = new H5PropertyListId(H5P.Template.DEFAULT);
            dataSetID = H5D.create(groupId, dataSetName, typeID,
                fSpaceID, defPropId, prop, defPropId);
            H5P.close(prop);

            // initial setup of storage selections
            // in file
            startFile[0] = 0;
            startFile[1] = 0;
            countFile[0] = 1;
            countFile[1] = lengthSlab;

            // only one block in memory used
            startMem[0] = 0;
            startMem[1] = 0;
            countMem[0] = 1;
            countMem[1] = lengthSlab;
        }


        /// <summary>
        /// Changes the buffer to a new length instead of the old dimensions
        /// Structure will be changed - memory will be enlarged
        /// </summary>
        public void ChangeStructureToNewLength(int newLength, bool copyContent = false)
        {
            var oldData = this.dataBuffer;
            this.dataBuffer = new T[newLength];

            if (copyContent)
            {
                // original content of old space is starting at offset zero so we dont have to care   
                int copyLength = Math.Min(newLength, (int) Length);
                // BlockCopy needs a primitive T; the count is in bytes, e.g. 100 doubles give 800.
                int sizeOfT = Marshal.SizeOf(typeof(T));
                Buffer.BlockCopy(oldData, 0, this.dataBuffer, 0, copyLength * sizeOfT);
            }

            // adapt all dimension structures to the new buffer length (in general they are all bigger)
            dimMem[1] = newLength;
            countMem[1] = newLength;
            // The file write position stays where it is; later flushes write newLength elements
            // from there.
            countFile[1] = newLength;

            // close the memory dataspace because of structure change - its length has to be changed
            H5S.close(mSpaceID);
            mSpaceID = H5S.create_simple(RANK, dimMem);
        }

        /// <summary>
        /// Copies given data to the beginning of the buffer
        /// no split blocks will be created
        /// </summary>
        /// <param name="data"></param>
        public void WriteToBuffer(T[] data)
        {
            // Data longer than the buffer throws; shorter data leaves the older elements in the
            // tail, and those are flushed too.
            data.CopyTo(dataBuffer, 0);
            dataBufferChanged = true;
        }

        /// <summary>
        /// Flushes buffer to file if data is written to the structure (buffer size reached or manually called)
        /// file size will be enlarged if necessary
        /// </summary>
        public override void FlushBufferToFile()
        {
            //write buffer only if it exists and contains valid data that was not written to file
            if (dataBufferChanged && dataBuffer != null)
            {
                // check if file dimensions have to be extended
                var currentDim = H5S.getSimpleExtentDims(fSpaceID);
                var candidateLength = startFile[1] + Length;

                // The file ends where this write ends: extended for each write, and the initial
                // extent shrunk when the buffer was cut before the first flush.
                if (candidateLength != currentDim[1])
                {
                    ExtendFileDataSet(candidateLength);
                }

                // setup hyperslabs for multi block write procedure
                H5S.selectHyperslab(mSpaceID, H5S.SelectOperator.SET, startMem, countMem);
                H5S.selectHyperslab(fSpaceID, H5S.SelectOperator.SET, startFile, countFile);

                // write new buffers values to file
                H5D.write<T>(dataSetID, typeID, mSpaceID, fSpaceID, new H5PropertyListId(H5P.Template.DEFAULT),
                    new H5Array<T>(dataBuffer));

                // next startfile pos
                startFile[1] += Length;

                dataBufferIndex = 0;
                dataBufferChanged = false;
            }
        }

        /// <summary>
        ///     Extends the datasets x dimension to a given length (can write
        ///     more further in the x dimension). Max
        ///     dimension for expanding x dimension is unlimited. It is impossible to extend a chunked dataset
        ///     beyond the maximum dimensions specified at creation time.
        /// </summary>
        private void ExtendFileDataSet(long newLength)
        {
            // close old part of dataspace    
            H5S.close(fSpaceID);

            // extend old dataspace to newLength - old parts will not be changed -> 2. parameter - new sizes for all dimensions
            H5D.setExtent(dataSetID, new[] { 1L, newLength });
            // The new file space replaces the closed one; the old handle must not be used
            // afterwards.
            fSpaceID = H5D.getSpace(dataSetID);
        }
    }
}
