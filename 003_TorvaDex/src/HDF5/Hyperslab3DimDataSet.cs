using System;
using System.Collections.Generic;

using HDF5DotNet;
using TorvaDex.Utilities;



namespace TorvaDex.HDF5
{
    /// <summary>
    /// Wrapper class that represents a 3-dim HDF5 hyperslab data set
    /// - appending data in the third dimension
    /// - reading data is not supported
    /// - files will be written of any data type - even if the hdf5-dotnet wrapper is not supporting the type in the generic function the H5 Native functions can be used instead.!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Hyperslab3DimDataSet<T> : HyperslabDataSetBase<T>
    {

        /// <summary>
        /// Fixed at 3: rows and columns are fixed, the third dimension (Z) grows.
        /// </summary>
        public override int RANK
        {
            get { return 3; }
        }

        //Current Rows
        public long Rows
        {
            // Rows and Cols stay as constructed; only Z can be changed by
            // ChangeStructureToNewNumberOfZValues.
            get { return dimMem[0]; }
        }
        //Current Columns
        public long Cols
        {
            get { return dimMem[1]; }
        }
        //Current Z
        public long Z
        {
            get { return dimMem[2]; }
        }

        /// <summary>
        /// 3-dim HDF5 hyperslab data set
        /// </summary>
        /// 
        /// <param name="groupId">ID of group object to add data set</param>
        /// <param name="dataSetName">Name of the data set</param>
        /// <param name="rows"></param>
        /// <param name="cols"></param>
        /// <param name="zSlab">Number of z-values in the beginning (to slab together)</param>
        /// <param name="chunkSizeZ">Chunk size of the data set in the z dimension.</param>
        /// <param name="filterPipeline">Filter pipline defeining the filters to use.</param>
        public Hyperslab3DimDataSet(H5GroupId groupId, string dataSetName, int rows, int cols, int zSlab, int chunkSizeZ, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
            : base(filterPipeline)
        {
            //Buffer definition
            dataBuffer = new T[rows * cols * zSlab];

            //Memory space definition
            dimMem[0] = rows;
            dimMem[1] = cols;
            // One buffer holds zSlab frames, each frame being rows x cols.
            dimMem[2] = zSlab;
            mSpaceID = H5S.create_simple(RANK, dimMem);

            //Type definition
            typeID = GetH5DataTypeIdOfArray<T>(dataBuffer);

            //File section 
            this.groupId = groupId;

            //File space definition (max size)
            long[] maxDims = new long[RANK];
            maxDims[0] = rows;
            maxDims[1] = cols;
            maxDims[2] = zSlab;
            // Only the third dimension is unlimited (-1), which HDF5 allows only with the chunked
            // layout set below.
            fSpaceID = H5S.create_simple(RANK, maxDims, new long[] { maxDims[0], maxDims[1], -1 }); //Set the 3. dimension as enlargeable!

            //Data property section
            H5PropertyListId dataProp = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // Each chunk holds chunkSizeZ complete frames.
            H5P.setChunk(dataProp, new long[] { rows, cols, chunkSizeZ });

            //Setting the filters
            if (FilterPipeline.ContainsKey(H5Filter.TypeId.SHUFFLING))
            {
                H5P.setShuffle(dataProp);
            }
            if (FilterPipeline.ContainsKey(H5Filter.TypeId.GZIP))
            {
                // The GZIP entry must be a GzipFilter; anything else is null here and setDeflate's
                // argument then throws.
                GzipFilter gzip = filterPipeline[H5Filter.TypeId.GZIP] as GzipFilter;
                H5P.setDeflate(dataProp, gzip.CompressionLevel);
            }

            //File (data) definition (create data sets)
            H5PropertyListId pcreate, paccess;
            pcreate = new H5PropertyListId(H5P.Template.DEFAULT);
            paccess = pcreate;
            dataSetID = H5D.create(groupId, dataSetName, typeID, fSpaceID,
                pcreate, dataProp, paccess);
            H5P.close(dataProp);

            //Hyperslab sizes
            startFile[0] = 0;
            startFile[1] = 0;
            startFile[2] = 0;
            countFile[0] = rows;
            countFile[1] = cols;
            // File and memory selections match, so each flush writes one Rows x Cols x Z block.
            countFile[2] = zSlab;

            startMem[0] = 0;
            startMem[1] = 0;
            startMem[2] = 0;
            countMem[0] = rows;
            countMem[1] = cols;
            countMem[2] = zSlab;
        }

        /// <summary>
        /// Sets a new z size for the data set.
        /// by default the data is not stored from the old buffer to the new buffer!
        /// The buffer is discarded [GC removed]. Use the copy parameter to copy contents to new buffer (if the old data missmatches by size copy as many as possible).
        /// </summary>
        /// <param name="newZ"></param>
        /// <param name="copyContent">If true the contents of the old buffer are copied to the new buffer</param>
        public void ChangeStructureToNewNumberOfZValues(int newZ, bool copyContent = false)
        {
            T[] oldBuffer = this.dataBuffer;
            // Unlike the 2-dim class, no buffer index is reset here; frames are addressed by their
            // number instead.
            this.dataBuffer = new T[Rows * Cols * newZ];
            if (copyContent)
            {
                // Keeps the first min(old, new) frames; the buffer has Z as the fastest index, so
                // the offset is i*Cols*Z + j*Z + k.
                int copySize = Math.Min(newZ, (int)Z);
                for (int k = 0; k < copySize; k++)
                {
                    for (int i = 0; i < Rows; i++)
                    {
                        for (int j = 0; j < Cols; j++)
                        {
                            // Old and new offsets use their own Z strides; e.g. Cols 2, Z 4 to 3:
                            // old (1,0,2) at 10 moves to new 8.
                            this.dataBuffer[i * Cols * newZ + j * newZ + k] = oldBuffer[i * Cols * Z + j * Z + k];
                        }
                    }
                }
            }
            dimMem[2] = newZ;
            countMem[2] = newZ;
            // Counts must follow dimMem or the memory and file selections differ in size.
            countFile[2] = newZ;
            H5S.close(mSpaceID);
            mSpaceID = H5S.create_simple(RANK, dimMem);
        }

        /// <summary>
        /// Writes a single row into a z-frame slice in a dedicated z-slice
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <param name="rowNumber"></param>
        /// <param name="row"></param>
        public void AddSliceRowToBuffer(int frameNumber, int rowNumber, T[] row)
        {
            // A row must hold exactly Cols values; frameNumber and rowNumber are not checked, and
            // values of Z or Rows and above go to the wrong place or throw.
            if (row.Length != Cols)
            {
                throw new ArgumentOutOfRangeException("row", String.Format("HDF5-Hyperslab set: Data array has {0} elements and {1} were expected!", row.Length, Cols));
            }
            for (int i = 0; i < row.Length; i++)
            {
                // Z is the innermost index, so neighbouring values in a row are Z elements apart.
                this.dataBuffer[rowNumber * Cols * Z + i * Z + frameNumber] = row[i];
            }
            dataBufferChanged = true;
        }

        /// <summary>
        /// Writes a flattened rectangular 2D-data frame into the 3D cube (only for fixed sizes of the z-values in the hyperslab!)
        /// 
        /// The Z-Frame is appended into the 3D-dataSet for the frameNumber Slice (No auto flushing!)
        /// 
        /// </summary>
        /// <param name="frame">Data have passed in row-major order.</param>
        public void AddFrameToBufferZColumnMajor(int frameNumber, T[] frame)
        {

            // A frame must be exactly Rows x Cols values.
            if (frame.Length != Rows * Cols)
            {
                throw new ArgumentOutOfRangeException("frame", String.Format("HDF5-Hyperslab set: Frame array has {0} elements and {1} were expected!", frame.Length, Rows * Cols));
            }

            // The frame is reshaped first because each element i lands at i*Z + frameNumber; the
            // order written follows what ReshapeArrayTo returns.
            T[] frameColMajor = MatrixOperations.ReshapeArrayTo<T>((int)Rows, (int)Cols, frame, MatrixOperations.MatrixStoragePolicy.RowMajor);

            for (int i = 0; i < frameColMajor.Length; i++)
            {
                // Same stride Z as AddSliceRowToBuffer; frameNumber must be below Z.
                this.dataBuffer[i * Z + frameNumber] = frameColMajor[i];
            }
            dataBufferChanged = true;
        }




        /// <summary>
        /// Writes the current buffer content into the buffer and extend it if necessary
        /// 
        /// Derives from base classes: It is required to call the derived base-class (directly or over a basis class).
        /// </summary>
        public override void FlushBufferToFile()
        {
            if (dataBufferChanged && dataBuffer != null)
            {
                // Extent is read fresh because extending replaces fSpaceID.
                long[] currentFileDim = H5S.getSimpleExtentDims(fSpaceID);

                //Check the size and if necessary extend the data set to the end of this block (a buffer cut
                // before the first flush shrinks the initial extent, so no empty frames stay behind)
                if (startFile[2] + Z != currentFileDim[2])
                {
                    ExtendFileDataSet(startFile[2] + Z);
                }

                //Select the hyperslab region to write to
                H5S.selectHyperslab(mSpaceID, H5S.SelectOperator.SET, startMem, countMem);
                // SET replaces the previous file selection so only the new Z block is written.
                H5S.selectHyperslab(fSpaceID, H5S.SelectOperator.SET, startFile, countFile);

                //Write data
                H5D.write<T>(dataSetID, typeID, mSpaceID, fSpaceID, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(this.dataBuffer));

                //Adjust start position for next hyperslab - frame
                this.startFile[2] += this.Z;

                //Reset data buffer status
                dataBufferChanged = false;
            }
        }

        /// <summary>
        /// Extends a data set (file) 
        /// </summary>
        /// <param name="newZ"></param>
        private void ExtendFileDataSet(long newZ)
        {
            //Close space ids and extend the data set
            H5S.close(fSpaceID);
            // The old file space is closed first; a fresh one is needed because old dataspace
            // handles keep the previous extent.
            H5D.setExtent(dataSetID, new long[] { Rows, Cols, newZ });
            //Assign new space id after extension
            fSpaceID = H5D.getSpace(dataSetID);
        }

    }
}
