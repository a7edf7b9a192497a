/*
 * Abstract base for HDF5 pipeline filters: each subclass supplies a profile, a type id, a name and
 * a description, and the base turns the profile into a readable label. The pipeline factory keys
 * filters by type id and checks their profile.
 */
using System;

namespace TorvaDex.HDF5
{
    [Serializable]
    public abstract class H5Filter
    {
        public enum ProfileType
        {
            Compression,
            Shuffling,
            ErrorChecking
        }

        public enum TypeId
        {
            GZIP,
            SHUFFLING
        }

        public abstract ProfileType Profile { get; }

        public abstract TypeId Type { get; }

        public abstract string Name { get; }

        public string ProfileName
        {
            get
            {
                switch (Profile)
                {
                    case ProfileType.Compression:
                        return "Compression";
                    case ProfileType.Shuffling:
                        return "Shuffling";
                    case ProfileType.ErrorChecking:
                        return "Error checking";
                }

                // Reached only for a ProfileType value outside the three named members, such as an
                // integer cast to the enum.
                return string.Empty;
            }
        }

        public abstract string Description { get; }
    }
}
