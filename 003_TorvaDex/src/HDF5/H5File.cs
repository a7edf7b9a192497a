/*
 * Creates an HDF5 file when constructed, truncating any existing file at that path, and holds its
 * handle until disposal. A filter pipeline keyed by filter type is kept for callers to read, and a
 * GZIP entry in it gets its compression level set here. Disposables in the protected children list
 * are disposed before the file handle is closed, but only through Dispose or Close; the finalizer
 * closes the handle alone.
 */
using HDF5DotNet;
using System.Collections.Generic;
using System;

namespace TorvaDex.HDF5
{
    public class H5File : IDisposable
    {
        protected H5FileId fileId;
        protected List<IDisposable> children;
        private string fileName;
        private Dictionary<H5Filter.TypeId, H5Filter> dataFilterPipeline;
        public string FileName
        {
            get { return fileName; }
        }

        public Dictionary<H5Filter.TypeId, H5Filter> DataFilterPipeline
        {
            get { return dataFilterPipeline; }
        }

        public H5File(string fileName = null, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline = null, int compressionLevel = 5)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Experiment.h5";
            }
            this.fileName = fileName;
            // ACC_TRUNC overwrites an existing file at this path rather than failing.
            this.fileId = H5F.create(fileName, H5F.CreateMode.ACC_TRUNC);
            if(filterPipeline == null)
            {
                filterPipeline = new Dictionary<H5Filter.TypeId, H5Filter>();
            }
            this.dataFilterPipeline = filterPipeline;
            if(filterPipeline.TryGetValue(H5Filter.TypeId.GZIP, out H5Filter filter))
            {
                ((GzipFilter)filter).CompressionLevel = compressionLevel;
            }
            this.children = new List<IDisposable>();
        }

        public void Close()
        {
            Dispose();
        }

        ~H5File()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in children)
                {
                    child.Dispose();
                }
            }
            // Clearing the handle after closing makes a repeated Dispose skip H5F.close.
            if (fileId != null)
            {
                H5F.close(fileId);
                fileId = null;
            }
        }
    }
}
