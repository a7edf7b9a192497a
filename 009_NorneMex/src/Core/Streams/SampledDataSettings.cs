/*
 * Holds the sample rate, ADC zero, unit conversion factor and SI unit of a sampled stream.
 */
namespace NorneMex.Core.Streams
{
    public class SampledDataSettings
    {
        public decimal SampleRate { get; set; }
        public int ADCZero { get; set; }
        public long UnitConversionFactor { get; set; }
        public string SIUnit { get; set; }

        public SampledDataSettings()
        {
            // Defaults are a 25000 sample rate and a zero ADC offset; UnitConversionFactor stays 0
            // and SIUnit null.
            SampleRate = 25000;
            ADCZero = 0;
        }

        public SampledDataSettings(decimal sampleRate, int adcZero, long nanoVPerAD, string unit)
        {
            SampleRate = sampleRate;
            ADCZero = adcZero;
            UnitConversionFactor = nanoVPerAD;
            SIUnit = unit;
        }

        /// <summary>
        /// copies this object
        /// </summary>
        public SampledDataSettings Copy()
        {
            // A memberwise clone suffices because every field is a value type or an immutable
            // string.
            return (SampledDataSettings) MemberwiseClone();
        }

        /// <summary>
        /// Exponentiation by squaring: for x = 3 and exp = 5 (binary 101), result becomes 3, x goes
        /// to 9 then 81, and result ends at 3 × 81 = 243. x is squared as an int, so large bases
        /// wrap around.
        /// </summary>
        private long IntPower(int x, uint exp)
        {
            long result = 1;
            while (exp != 0)
            {
                if ((exp & 1) == 1) result *= x;
                x *= x;
                exp >>= 1;
            }

            return result;
        }
    }
}
