/*
 * Describes the gzip compression filter for the HDF5 filter pipeline. It reports the compression
 * profile and the GZIP type id, and holds a compression level that is kept between 0 and 9.
 */
using System;

namespace TorvaDex.HDF5
{
    [Serializable]
    public class GzipFilter : H5Filter
    {
        private int compressionLevel;

        public override ProfileType Profile
        {
            get
            {
                return ProfileType.Compression;
            }
        }

        public override TypeId Type
        {
            get
            {
                return TypeId.GZIP;
            }
        }

        public override string Name
        {
            get
            {
                return "Gzip Compression";
            }
        }

        public override string Description
        {
            get
            {
                return "Data compression using the zlib library (part of the HDF5 defintion and thus provided by every HDF5 installation).";
            }
        }

        public int CompressionLevel
        {
            get
            {
                return compressionLevel;
            }

            set
            {
                // Values outside 0..9 are ignored without error, so setting 12 or -1 keeps the
                // previous level; the field starts at 0.
                if (-1 < value && value < 10)
                {
                    compressionLevel = value;
                }
            }
        }

        public Tuple<int, int> RangeOfCompressionLevel
        {
            get
            {
                // Builds a new tuple on each call; Item1 0 and Item2 9 are the same bounds the
                // setter accepts.
                return new Tuple<int, int>(0, 9);
            }
        }
    }
}
