using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using HDF5DotNet;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Wrapper class that represents a 2-dim HDF5 hyperslab data set
    /// - appending data in the column dimension
    /// - reading data is not supported
    /// - the number of columns can be adjusted after creation (flushing the present content first and try not to change to often otherwise the performance will be extremely low).
    /// - files will be written of any data type - even if the hdf5-dotnet wrapper is not supporting the type in the generic function the H5 Native functions can be used instead.!
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Hyperslab2DimDataSet<T> : HyperslabDataSetBase<T>
    {

        /// <summary>
        /// Fixed at 2, so every dimension array sized by the base constructor from RANK holds
        /// exactly rows and columns.
        /// </summary>
        public override int RANK
        {
            get { return 2; }
        }

        //Current Rows
        public long Rows
        {
            // Row count never changes after construction; only the column count can be replaced.
            get { return dimMem[0]; }
        }
        //Current Columns
        public long Cols
        {
            get { return dimMem[1]; }
        }


        /// <summary>
        /// 2-dim HDF5 hyperslab data set - appending data in the column dimension 
        /// </summary>
        /// <param name="groupId">ID of group object to add data set</param>
        /// <param name="dataSetName">Name of the data set</param>
        /// <param name="rows"></param>
        /// <param name="colsSlab">Number of columns in the beginning</param>
        /// <param name="chunkSize">Chunk size of the data set in the column dimension.</param>
        /// <param name="filterPipeline">Filter pipline defeining the filters to use.</param>
        public Hyperslab2DimDataSet(H5GroupId groupId, string dataSetName, int rows, int colsSlab, int chunkSize, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
            : base(filterPipeline)
        {
            //Buffer definition
            dataBuffer = new T[rows * colsSlab];

            //Memory space definition
            dimMem[0] = rows;
            // Memory space covers one whole buffer of rows x colsSlab, the unit written by each
            // flush.
            dimMem[1] = colsSlab;
            mSpaceID = H5S.create_simple(RANK, dimMem);

            //Type definition
            typeID = GetH5DataTypeIdOfArray<T>(dataBuffer);

            //File section 
            this.groupId = groupId;

            //File space definition (max size)
            long[] maxDims = new long[RANK];
            maxDims[0] = rows;
            maxDims[1] = colsSlab;
            // Rows stay fixed while columns are unlimited (-1), so the data set can grow
            // column-wise; HDF5 only allows unlimited dimensions on chunked data sets, hence the
            // chunk setting below.
            fSpaceID = H5S.create_simple(RANK, maxDims, new long[] { maxDims[0], -1 }); //Set the second dimension as enlargeable!

            //Data property section
            H5PropertyListId dataProp = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // A chunk spans all rows and chunkSize columns, so each compressed block holds
            // complete columns.
            H5P.setChunk(dataProp, new long[] { rows, chunkSize });

            //Setting the filters
            if (FilterPipeline.ContainsKey(H5Filter.TypeId.SHUFFLING))
            {
                // Shuffle is added before deflate so the byte reordering runs ahead of compression
                // in the pipeline.
                H5P.setShuffle(dataProp);
            }
            if (FilterPipeline.ContainsKey(H5Filter.TypeId.GZIP))
            {
                // The entry under the GZIP key must be a GzipFilter; any other type gives null
                // here and the next line throws.
                GzipFilter gzip = filterPipeline[H5Filter.TypeId.GZIP] as GzipFilter;
                H5P.setDeflate(dataProp, gzip.CompressionLevel);
            }

            //File (data) definition (create data sets)
            H5PropertyListId pcreate, paccess;
            pcreate = new H5PropertyListId(H5P.Template.DEFAULT);
            paccess = pcreate;
            // The initial file extent equals one buffer, so the first flush of an unchanged buffer
            // fits without extending.
            dataSetID = H5D.create(groupId, dataSetName, typeID, fSpaceID,
                pcreate, dataProp, paccess);
            H5P.close(dataProp);

            //Hyperslab sizes
            startFile[0] = 0;
            startFile[1] = 0;
            countFile[0] = rows;
            // File and memory selections have the same counts, so each write copies the whole
            // buffer into a block of Cols columns.
            countFile[1] = colsSlab;

            startMem[0] = 0;
            startMem[1] = 0;
            countMem[0] = rows;
            countMem[1] = colsSlab;
            // Counts elements, not columns; AppendToBufferCol divides it by Rows to get the next
            // column.
            dataBufferIndex = 0;


        }

        /// <summary>
        /// Sets a new column size for the data set
        /// by default the data is not stored from the old buffer to the new buffer!
        /// The old buffer is discared [GC removed]. Use the copy parameter to copy contents to new buffer (if the the old data missmatches by size copy as many as possible).
        /// </summary>
        /// <param name="newCols"></param>
        /// <param name="copyContent">If true the contents of the old buffer are copied to the new buffer</param>
        public void ChangeStructureToNewNumberOfColumns(int newCols, bool copyContent = false)
        {
            T[] oldBuffer = this.dataBuffer;
            // The buffer is replaced but the file position startFile is kept, so later flushes
            // continue after the columns already written.
            this.dataBuffer = new T[Rows * newCols];
            this.dataBufferIndex = 0;
            if (copyContent)
            {
                //BlockCopy requires offset/count by bytes ...
                int copySize = Math.Min(newCols, (int)Cols);
                // Buffer.BlockCopy only accepts primitive element arrays, so copying with content
                // works only when T is primitive.
                int bytesOfType = Marshal.SizeOf(typeof(T));
                for (int i = 0; i < Rows; i++)
                {
                    // Row-major layout: row i starts at i*Cols in the old buffer and at i*newCols
                    // in the new one, scaled to bytes.
                    Buffer.BlockCopy(oldBuffer, i * (int)Cols * bytesOfType, dataBuffer, i * newCols * bytesOfType, copySize * bytesOfType);
                }
            }
            // The count arrays must change together with dimMem or the memory and file selections
            // disagree on the next write.
            dimMem[1] = newCols;
            countMem[1] = newCols;
            countFile[1] = newCols;
            // The old memory space is closed before being replaced so its HDF5 handle is not
            // leaked.
            H5S.close(mSpaceID);
            mSpaceID = H5S.create_simple(RANK, dimMem);
        }

        /// <summary>
        /// Writes a complete row into the buffer (no autos flush to file!)
        /// </summary>
        /// <param name="row"></param>
        /// <param name="dataRow"></param>
        public void WriteToBufferRow(int row, T[] dataRow)
        {
            // A row must match the current column count exactly; the buffer is row-major with Cols
            // elements per row.
            if (dataRow.Length != Cols)
            {
                throw new ArgumentOutOfRangeException("dataRow", String.Format("HDF5-Hyperslab set: Data array has {0} elements and {1} were expected!", dataRow.Length, Cols));
            }

            // No bounds check on row; an index of Rows or more throws from CopyTo.
            dataRow.CopyTo(dataBuffer, row * Cols);
            dataBufferChanged = true;
        }

        /// <summary>
        /// Writes a complete column into the buffer (no autos flush to file!)
        /// </summary>
        /// <param name="col"></param>
        /// <param name="dataCol"></param>
        public void WriteToBufferCol(int col, T[] dataCol)
        {
            if (dataCol.Length != Rows)
            {
                throw new ArgumentOutOfRangeException("dataCol", String.Format("HDF5-Hyperslab set: Data array has {0} elements and {1} were expected!", dataCol.Length, Rows));
            }

            // Walks down one column of the row-major buffer: start at col and step by Cols; e.g.
            // with 4 columns, col 1 hits 1, 5, 9, ...
            int dataIndex = col;
            for (int i = 0; i < dataCol.Length; i++)
            {
                dataBuffer[dataIndex] = dataCol[i];
                dataIndex += (int)Cols;
            }
            dataBufferChanged = true;

        }

        /// <summary>
        /// Syntactic sugar to define the appending of column values
        /// The column index for writing the data is continued
        /// </summary>
        /// <param name="dataCol">Column array to write</param>
        /// <param name="autoFlush">If true the buffer is flushed to the file as soon as it is full</param>
        public void AppendToBufferCol(T[] dataCol, bool autoFlush = false)
        {
            // Column index is the element count divided by rows; e.g. Rows = 3 and index 6 writes
            // column 2.
            this.WriteToBufferCol((int)(this.dataBufferIndex / Rows), dataCol);
            this.dataBufferIndex += Rows;

            //Flush the buffer once all columns are filled
            if (autoFlush && this.dataBufferIndex >= dataBuffer.Length)
            {
                this.FlushBufferToFile();
            }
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
                // Current file extent is re-read on every flush because ExtendFileDataSet replaces
                // fSpaceID.
                long[] currentFileDim = H5S.getSimpleExtentDims(fSpaceID);

                //Check the size and if necessary extend the data set to the end of this block (a buffer cut
                // before the first flush shrinks the initial extent, so no empty columns stay behind)
                if (startFile[1] + Cols != currentFileDim[1])
                {
                    ExtendFileDataSet(startFile[1] + Cols);
                }

                //Select the hyperslab region to write to
                H5S.selectHyperslab(mSpaceID, H5S.SelectOperator.SET, startMem, countMem);
                // SET replaces any previous selection, so each flush selects only the new block.
                H5S.selectHyperslab(fSpaceID, H5S.SelectOperator.SET, startFile, countFile);

                //Write data
                H5D.write<T>(dataSetID, typeID, mSpaceID, fSpaceID, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(this.dataBuffer));

                //Adjust start position for next hyperslab - frame
                this.startFile[1] += this.Cols;

                //Reset data buffer status
                dataBufferIndex = 0;
                // A flush writes the whole buffer even if only some columns were filled; unfilled
                // columns are stored as default values of T.
                dataBufferChanged = false;
            }
        }


        /// <summary>
        /// Extends a data set (file) 
        /// </summary>
        /// <param name="newCols"></param>
        private void ExtendFileDataSet(long newCols)
        {
            //Close space ids and extend the data set
            H5S.close(fSpaceID);
            // The old file space is closed first; a new one is fetched because an existing
            // dataspace handle keeps its old extent.
            H5D.setExtent(dataSetID, new long[] { Rows, newCols });
            //Assign new space id after extension
            fSpaceID = H5D.getSpace(dataSetID);
        }

    }
}
