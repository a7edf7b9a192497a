using HDF5DotNet;
using System.Collections.Generic;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Adds a fixed data group to the base file; every hyperslab dataset created here lives under
    /// that group and is registered as a child of the file.
    /// </summary>
    public class H5DatasetFile : H5File
    {
        private const string DataSetsGroupName = @"/data";

        /// <summary>
        /// Opens a HDF5 dataset file in a writable mode for writing datasets using a HDF5 filter pipeline 
        /// i.e. a dictionary
        /// containing all filters used for writing data sets in the file structured like:
        /// {FilterID (HDF5_NATIVE_UINT32), (FilterConfigurationFlags (always 1 ), NumberOfParameters (in 32bit words, currently zero),
        /// Parameters(currently no means))},
        /// {FilterID (H5Z_FILTER_DEFLATE (1)), (FilterConfigurationFlags (always 1 ), NumberOfParameters (in 32bit words, currently 1),
        /// Parameters(compressionlevel))}
        /// </summary>
        /// <param name="fileName">the file's name</param>
        public H5DatasetFile(string fileName, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline = null, int compressionLevel = 5) : base(fileName, 
            filterPipeline, compressionLevel)
        {
            // The group is created once per opened file and its handle closed right away; the
            // create methods reopen it by path, so creating it a second time in the same file
            // would fail.
            H5G.close(H5G.create(fileId, DataSetsGroupName));
        }

        /// <summary>
        /// Creates a one dimensional hyperslab dataset
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataSetName"></param>
        /// <param name="lengthSlab">the dimension of the hyperslab</param>
        /// <param name="chunkSize">size which is used inside .hdf5 dataspace for every access, should be a power of 2</param>
        /// <param name="filterPipeline"></param>
        /// <returns></returns>
        public Hyperslab1DimDataSet<T> CreateHyperslab1DimDataSet<T>(string dataSetName, long lengthSlab, long chunkSize,
            Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
        {
            // The group handle is only needed while the dataset is created and is closed before
            // returning, so the dataset must not keep using it for later group operations.
            var groupId = H5G.open(fileId, DataSetsGroupName);
            Hyperslab1DimDataSet<T> dataSet;
            try { dataSet = new Hyperslab1DimDataSet<T>(groupId, dataSetName, lengthSlab, chunkSize, filterPipeline); }
            finally { H5G.close(groupId); }
            // Registered with the file so its lifetime follows the file's, not the caller's.
            children.Add(dataSet);
            return dataSet;
        }

        /// <summary>
        /// Creates a two dimensional hyperslab dataset
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataSetName"></param>
        /// <param name="rows">the amount of rows in the dataset</param>
        /// <param name="colsSlab">the amount of columns which are written simultaneously</param>
        /// <param name="chunkSize"></param>
        /// <param name="filterPipeline"></param>
        /// <returns></returns>
        public Hyperslab2DimDataSet<T> CreateHyperslab2DimDataSet<T>(string dataSetName, int rows, int colsSlab, int chunkSize, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
        {
            var groupId = H5G.open(fileId, DataSetsGroupName);
            Hyperslab2DimDataSet<T> dataSet;
            try { dataSet = new Hyperslab2DimDataSet<T>(groupId, dataSetName, rows, colsSlab, chunkSize, filterPipeline); }
            finally { H5G.close(groupId); }
            children.Add(dataSet);
            return dataSet;
        }

        /// <summary>
        /// Creates a three dimensional hyperslab dataset
        /// The 3rd dimension is the slabbing-dimension here
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataSetName"></param>
        /// <param name="rows">the amount of rows in the 2dim planes which steps along the 3rd dimension</param>
        /// <param name="cols">the amount of columns in the 2dim planes which steps along the 3rd dimension</param>
        /// <param name="zSlab">the length of the 2 dim planes wich are written simultaneously</param>
        /// <param name="chunkSizeZ">the dimension of the hyperslab chunks in the file along the slab dimension</param>
        /// <param name="filterPipeline"></param>
        /// <returns></returns>
        public Hyperslab3DimDataSet<T> CreateHyperslab3DimDataSet<T>(string dataSetName, int rows, int cols, int zSlab, int chunkSizeZ, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
        {
            var groupId = H5G.open(fileId, DataSetsGroupName);
            Hyperslab3DimDataSet<T> dataSet;
            try
            {
                dataSet = new Hyperslab3DimDataSet<T>(groupId, dataSetName, rows, cols, zSlab, chunkSizeZ, filterPipeline);
                // Same steps as the other create methods, only in a different order; registering
                // before or after closing the group makes no difference here.
                children.Add(dataSet);
            }
            finally { H5G.close(groupId); }
            return dataSet;
        }
    }
}
