/*
 * Describes the byte shuffling filter: it reports the shuffling profile and the SHUFFLING type id,
 * with a fixed name and description. The pipeline factory lets it be enabled only while a
 * compression filter is on.
 */
using System;

namespace TorvaDex.HDF5
{
    [Serializable]
    public class ShufflingFilter : H5Filter
    {
        public override ProfileType Profile
        {
            get
            {
                return ProfileType.Shuffling;
            }
        }

        public override TypeId Type
        {
            get
            {
                return TypeId.SHUFFLING;
            }
        }

        public override string Name
        {
            get
            {
                return "Shuffling";
            }
        }

        public override string Description
        {
            get
            {
                return "Data is shuffled by its byte position in the data unit to improve compression performance." +
                  "That means the 1st, 2nd, 3rd, and 4th bytes of integers are stored together respectively.";
            }
        }
    }
}
