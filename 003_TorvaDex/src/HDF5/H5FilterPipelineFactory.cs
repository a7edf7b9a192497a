/*
 * Holds one filter per type id with an on/off flag, and hands out the enabled filters as a
 * pipeline. Enabling and disabling follow rules that tie shuffling to compression. Shuffling can
 * be enabled only while some compression filter is on, and gzip only if no other compression
 * filter is on. Enabling a compression filter also switches an available, disabled shuffling
 * filter on, and turning gzip off switches shuffling off. Both dictionaries are filled together in
 * the constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorvaDex.HDF5
{
    [System.Serializable]
    public class H5FilterPipelineFactory
    {
        private Dictionary<H5Filter.TypeId, H5Filter> availableFilters;
        private Dictionary<H5Filter.TypeId, bool> filterEnabled;

        public H5FilterPipelineFactory(IEnumerable<H5Filter> h5DataFilters, Dictionary<H5Filter.TypeId, bool> enabled)
        {
            availableFilters = new Dictionary<H5Filter.TypeId, H5Filter>();
            filterEnabled = new Dictionary<H5Filter.TypeId, bool>();
            foreach (var filter in h5DataFilters)
            {
                availableFilters[filter.Type] = filter;
                // The enabled dictionary must hold every supplied filter's type, or its indexer
                // throws KeyNotFoundException; a repeated type overwrites the earlier filter and
                // flag, so the last one wins.
                filterEnabled[filter.Type] = enabled[filter.Type];
            }
        }

        public H5Filter GetH5Filter(H5Filter.TypeId typeId)
        {
            if (availableFilters.ContainsKey(typeId))
            {
                return availableFilters[typeId];
            }

            // Null for a type that was not supplied; EnableFilter calls this only after finding
            // the key in filterEnabled.
            return null;
        }

        public Dictionary<H5Filter.TypeId, H5Filter> GetConfiguredH5FilterPipeline()
        {
            var returnPipeline = new Dictionary<H5Filter.TypeId, H5Filter>();
            foreach (var filterPair in availableFilters)
            {
                if (filterEnabled[filterPair.Key])
                {
                    // Only enabled filters go into the result, and each is passed through
                    // ObjectCloner.Clone instead of being returned as the stored instance.
                    var filterForPipeline = ObjectCloner.Clone(filterPair.Value);
                    returnPipeline[filterPair.Key] = filterForPipeline;
                }
            }

            return returnPipeline;
        }

        public bool IsFilterEnabled(H5Filter.TypeId typeId)
        {
            return filterEnabled.ContainsKey(typeId) && filterEnabled[typeId];
        }

        public bool CanEnableFilter(H5Filter.TypeId typeId)
        {
            // Type ids not listed here have no precondition and return true.
            if (typeId == H5Filter.TypeId.SHUFFLING)
            {
                return checkShufflingEnablePrecondition();
            }

            if (typeId == H5Filter.TypeId.GZIP)
            {
                return checkGzipEnablePrecondition();
            }

            return true;
        }

        public bool EnableFilter(H5Filter.TypeId typeId)
        {
            // Returns false both for unknown types and for a failed precondition; for example,
            // enabling SHUFFLING while GZIP is off returns false and leaves the flag unchanged.
            if (filterEnabled.ContainsKey(typeId) && CanEnableFilter(typeId))
            {
                filterEnabled[typeId] = true;
                // Enabling a compression filter such as GZIP also switches shuffling on through
                // postConditionCompressionActivated.
                if (GetH5Filter(typeId).Profile == H5Filter.ProfileType.Compression)
                {
                    postConditionCompressionActivated();
                }

                return true;
            }

            return false;
        }

        public bool DisableFilter(H5Filter.TypeId typeId)
        {
            // Disabling a filter that is already off, or unknown, returns false; only GZIP also
            // switches shuffling off, and other compression-profile filters do not.
            if (filterEnabled.ContainsKey(typeId) && filterEnabled[typeId])
            {
                if (typeId == H5Filter.TypeId.GZIP)
                {
                    filterEnabled[typeId] = false;

                    postConditionCompressionDeactivated();

                    return true;
                }
                else
                {
                    filterEnabled[typeId] = false;

                    return true;
                }
            }

            return false;
        }

        private bool checkShufflingEnablePrecondition()
        {
            // True when at least one compression-profile filter is currently on.
            return availableFilters.Any(f => f.Value.Profile == H5Filter.ProfileType.Compression && filterEnabled[f.Key]);
        }

        private bool checkGzipEnablePrecondition()
        {
            // GZIP itself being on does not block, so enabling gzip again while it is on succeeds.
            return !availableFilters.Any(f => f.Value.Profile == H5Filter.ProfileType.Compression && filterEnabled[f.Key] && f.Key != H5Filter.TypeId.GZIP);
        }

        private void postConditionCompressionDeactivated()
        {
            if (filterEnabled.ContainsKey(H5Filter.TypeId.SHUFFLING) && filterEnabled[H5Filter.TypeId.SHUFFLING])
            {
                filterEnabled[H5Filter.TypeId.SHUFFLING] = false;
            }
        }

        private void postConditionCompressionActivated()
        {
            // Checks by profile but writes the SHUFFLING key. The condition is false when
            // shuffling is already on or no shuffling-profile filter was supplied, and then the
            // flags stay unchanged.
            if (availableFilters.Any(f => f.Value.Profile == H5Filter.ProfileType.Shuffling && !filterEnabled[f.Key]))
            {
                filterEnabled[H5Filter.TypeId.SHUFFLING] = true;
            }
        }
    }
}
