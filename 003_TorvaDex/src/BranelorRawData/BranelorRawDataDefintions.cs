namespace TorvaDex.BranelorRawData
{
    /// <summary>
    /// Constant unit definitions (may move to another file)
    /// </summary>
    public static class BranelorRawDataDefintions
    {

        /// <summary>
        /// Basic time stamp frequency (the raw data classes assume on data acquisition with a constant frequency of 1MHz ...
        /// Streams with different frequencies will be converted to this unit by using the time stamp event!
        /// </summary>
        public const int BasicTimeStampFrequencyInHz = 1000000; //1 Mhz

        /// <summary>
        /// Defines the time stamp of the DateTime class (1 tick represents 100 ns) -> 10 000 000 
        /// </summary>
        public const int DateTimeStampFrequency = 10000000; //1 s

        /// <summary>
        /// Converts a micro second tick in frequency
        /// </summary>
        /// <param name="tick">Tick in micro seconds</param>
        /// <returns></returns>
        public static decimal ConvertTickInMicroSecToFrequencyInHz(int tick)
        {
            // 10 000 000 * 0.1 is 1 000 000, so a tick of t microseconds gives 1 000 000 / t Hz;
            // e.g. 50 gives 20 000 Hz. A tick of 0 throws DivideByZeroException.
            return DateTimeStampFrequency * 0.1M / tick;
        }
    }
}
