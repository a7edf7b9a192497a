/*
 * Holds a default ADC bit count, which starts at -1 until a caller sets it.
 */
namespace TorvaDex
{
    public class AdditionalConversionInfo
    {
        public int DefaultAdcBits { get; set; }

        public AdditionalConversionInfo()
        {
            this.DefaultAdcBits = -1;
        }
    }
}
