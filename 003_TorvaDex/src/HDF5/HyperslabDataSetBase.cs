using System;
using System.Collections.Generic;
using HDF5DotNet;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Base class for hyperslab based datasets
    /// 
    /// Can be used for special write operations on top of the HDF5 Native Library.
    /// Makes it easier to access the H5 native functions because only the variables for access are required ...
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class HyperslabDataSetBase<T> : IDisposable
    {


        //---------------------------------------------------------
        // H5 Hyperslab variables

        protected H5GroupId groupId;
        //Type identifier
        protected H5DataTypeId typeID;
        //Data set identifier
        protected H5DataSetId dataSetID;
        //Space identifiers on disk (file based)
        protected H5DataSpaceId fSpaceID;
        //Space identifiers in memory (buffer based)
        protected H5DataSpaceId mSpaceID;

        //Data buffer to hold the hyperslab
        protected T[] dataBuffer;
        //Index to current buffer position (used in the multi-dim to one-dim stuff) e.g. for appending columns
        protected long dataBufferIndex;
        /// <summary>
        /// Set by the buffer writers and cleared by a flush; a flush does nothing while it is
        /// false.
        /// </summary>
        protected bool dataBufferChanged;


        // Member variables
        protected long[] dimMem;

        //---------------------------------------------------------
        // Filter stuff

        private Dictionary<H5Filter.TypeId, H5Filter> filterPipeline;
        // Variables for hyperslab slicing for the dimensions.
        protected long[] startFile;
        protected long[] countFile;
        protected long[] startMem;
        protected long[] countMem;


        /// <summary>
        /// Read by the base constructor through a virtual call, so overrides must return a constant
        /// and not use derived-class fields.
        /// </summary>
        public abstract int RANK { get; }


        //Flushs the data from the data buffer (if no unflushed data exists or no data acquired nothing is flushed)
        public abstract void FlushBufferToFile();

        public Dictionary<H5Filter.TypeId, H5Filter> FilterPipeline
        {
            get { return this.filterPipeline; }
        }


        protected HyperslabDataSetBase(Dictionary<H5Filter.TypeId, H5Filter> filterPipeline = null)
        {
            //Member variables
            dimMem = new long[RANK];

            // Hyperslab variables
            startFile = new long[RANK];
            countFile = new long[RANK];
            startMem = new long[RANK];
            countMem = new long[RANK];

            //Either set the pipliene or use the default
            if (filterPipeline == null)
            {
                // With no pipeline given, an empty one means no shuffle and no compression.
                this.filterPipeline = new Dictionary<H5Filter.TypeId, H5Filter>();

            }
            else
            {
                this.filterPipeline = filterPipeline;
            }
        }

        protected static H5DataTypeId GetH5DataTypeIdOfArray<K>(K[] array)
        {
            // The HDF5 type comes from the CLR element type name; unmapped types throw.
            H5T.H5Type? typeH5 = H5Utils.MapClrTypeToH5Type(array.GetType().GetElementType().FullName);
            if (!typeH5.HasValue)
            {
                throw new Exception("Type is not supported!");
            }
            // A copy of the type is returned, so the instance owns its own type handle.
            return H5T.copy(typeH5.Value);
        }


        public void AddAttribute<AT>(string attributeName, AT attribute)
        {
            // A single value is wrapped into a one-element array and written as an attribute of
            // the data set.
            H5Utils.WriteAttributesGroup(dataSetID, attributeName, new AT[] { attribute });
        }

        public void AddAttribute<AT>(string attributeName, AT[] attribute)
        {
            H5Utils.WriteAttributesGroup(dataSetID, attributeName, attribute);
        }

        /// <summary>
        /// Releases resources on the destructor
        /// </summary>
        ~HyperslabDataSetBase()
        {
            // The finalizer also flushes, which calls into HDF5 from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Releases resources (ID`s of space, file, memory etc.)
        /// </summary>
        public void Dispose()
        {

            // Dispose flushes the pending buffer before closing handles, so data not yet flushed
            // is written.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fields are set to null after closing so a second Dispose does not close handles again.
        /// </summary>
        public void Dispose(bool disposing) 
        {
            //Flush the buffer into the data set
            FlushBufferToFile();

            //Release resources
            if (fSpaceID != null)
            {
                H5S.close(fSpaceID);
                fSpaceID = null;
            }
            if (mSpaceID != null)
            {
                H5S.close(mSpaceID);
                mSpaceID = null;
            }
            if (dataSetID != null)
            {
                H5D.close(dataSetID);
                dataSetID = null;
            }
            if (typeID != null)
            {
                H5T.close(typeID);
                typeID = null;
            }
        }
    }
}
