using System;
using HDF5DotNet;

namespace TorvaDex.HDF5
{

    /// <summary>
    /// Reads a hyperslab 3 Dim data set ...
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HyperslabDataSetReader<T> : IDisposable
    {
        //Number of dimensions
        private int rank;
        /// <summary>
        /// RANK of the data set
        /// </summary>
        public int RANK
        {
            get { return rank; }
        }
        //Name of the data set to read ...
        private string datasetName;
        /// <summary>
        /// Name of the data set to read
        /// </summary>
        public string DatasetName
        {
            get { return datasetName; }
        }

        //H5 Hyperslab variables
        private H5GroupId groupId;
        //Type identifier
        private H5DataTypeId typeID;
        //Data set identifier
        private H5DataSetId dataSetID;
        //Space identifiers on disk (file based)
        private H5DataSpaceId fSpaceID;
        //Space identifiers in memory (buffer based)
        private H5DataSpaceId mSpaceID;
        //Data buffer to hold the read hyperslab
        private T[] dataBuffer;
        //Values of the data set dimensions
        private long[] dims;

        // Variables representing hyperslab slicing for the dimensions.
        private long[] startFile;
        private long[] startMem;
        private long[] count;

        /// <summary>
        /// Creates a reader for slice based hyperslab dataSets (supports a three dimensional hyperslab data set)
        /// </summary>
        /// <param name="groupId">group object associated with the data set</param>
        /// <param name="datasetName">name of the data set</param>
        public HyperslabDataSetReader(H5GroupId groupId, string datasetName)
        {
            this.groupId = groupId;
            this.datasetName = datasetName;

            //Initialize all rank-independent variables
            dataSetID = H5D.open(groupId, datasetName);
            fSpaceID = H5D.getSpace(dataSetID);

            // Rank is taken from the file, but slab setup below always uses three dimensions, so a
            // data set with fewer dimensions fails there.
            rank = H5S.getSimpleExtentNDims(fSpaceID);
            dims = H5S.getSimpleExtentDims(fSpaceID);

            // An empty array is enough; only its element type is used.
            typeID = GetH5DataTypeIdOfArray<T>(new T[0]);

            InitializeSlabStructure();
        }

        private void InitializeSlabStructure()
        {
            //Used to specify a slab -> first is start second is extent
            startFile = new long[RANK];
            startFile[0] = 0;
            startFile[1] = 0;
            startFile[2] = 0;

            startMem = new long[RANK];
            startMem[0] = 0;
            startMem[1] = 0;
            startMem[2] = 0;

            count = new long[RANK];
            count[0] = dims[0];
            count[1] = dims[1];
            // One frame per read: all rows and columns at one position along the third dimension.
            count[2] = 1; //Frame by frame
            mSpaceID = H5S.create_simple(RANK, count);

            //Select
            H5S.selectHyperslab(mSpaceID, H5S.SelectOperator.SET, startMem, count);

            //Resize in frame dimensions
            dataBuffer = new T[dims[0] * dims[1]]; //Allocate buffers
        }

        /// <summary>
        /// Reads the next frame in the 3-dim hyperslab
        /// </summary>
        /// <returns></returns>
        public T[] ReadSlice(int sliceNumber)
        {
            //Specify slice number
            startFile[2] = sliceNumber;

            //Select in file space
            H5S.selectHyperslab(fSpaceID, H5S.SelectOperator.SET, startFile, count);
            //Read
            H5D.read(dataSetID, typeID, mSpaceID, fSpaceID, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(dataBuffer));


            // The same buffer is returned every call, so the next read overwrites the previous
            // result; callers must copy to keep it.
            return dataBuffer;
        }


        protected static H5DataTypeId GetH5DataTypeIdOfArray<K>(K[] array)
        {
            H5T.H5Type? typeH5 = H5Utils.MapClrTypeToH5Type(array.GetType().GetElementType().FullName);
            if (!typeH5.HasValue)
            {
                throw new Exception("Type is not supported!");
            }
            return H5T.copy(typeH5.Value);
        }

        /// <summary>
        /// Releases resources (ID`s of space, file, memory etc.)
        /// </summary>
        public void Dispose()
        {
            if (fSpaceID != null)
            {
                H5S.close(fSpaceID);
            }
            if (mSpaceID != null)
            {
                H5S.close(mSpaceID);
            }
            if (dataSetID != null)
            {
                H5D.close(dataSetID);
            }
            if (typeID != null)
            {
                H5T.close(typeID);
            }


        }
    }


}
