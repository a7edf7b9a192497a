/*
 * Static helpers that narrow integer ADC samples. They clamp values to the 16- or 24-bit range,
 * shift them right by a computed bit count, and measure how many bits a value range needs. They
 * also derive a scaling factor and offset to millivolts. GetMostSignificantBit feeds the bit-range
 * and shift calculations, whose results can serve as the shiftCount for ShiftingBits or
 * ShiftingBitsInt.
 */
namespace TorvaDex.Utilities
{
    public static class AdcConversion
    {
        /// <summary>
        /// Bounds of a signed 24-bit integer, -2^23 through 2^23-1.
        /// </summary>
        private const int Int24MaxValue = 8388607;
        private const int Int24MinValue = -8388608;

        public static short MapAdcIntValueToShort(int adcValue)
        {
            // Saturates instead of wrapping: 40000 becomes 32767 and -40000 becomes -32768.
            return adcValue > short.MaxValue ? short.MaxValue : (adcValue < short.MinValue ? short.MinValue : (short)adcValue);
        }

        public static int MapAdcIntValueToInt24(int adcValue)
        {
            return adcValue > Int24MaxValue ? Int24MaxValue : (adcValue < Int24MinValue ? Int24MinValue : adcValue);
        }

        public static short[] ShiftingBits(int[] unshiftedValues, int shiftCount)
        {
            var scaledValues = new short[unshiftedValues.Length];
            for (var i = 0; i < unshiftedValues.Length; i++)
            {
                // >> on int is arithmetic, so negatives stay negative and round toward negative
                // infinity: -5 >> 1 is -3.
                var shiftValue = unshiftedValues[i] >> shiftCount;
                // Convert.ToInt16 throws OverflowException if a shifted value still lies outside
                // the short range, e.g. 70000 >> 1 = 35000.
                scaledValues[i] = System.Convert.ToInt16(shiftValue);
            }

            return scaledValues;
        }

        public static int[] ShiftingBitsInt(int[] unshiftedValues, int shiftCount)
        {
            var shiftedValues = new int[unshiftedValues.Length];
            for (var i = 0; i < unshiftedValues.Length; i++)
            {
                int shiftValue = unshiftedValues[i] >> shiftCount;
                shiftedValues[i] = shiftValue;
            }

            return shiftedValues;
        }

        public static int GetMostSignificantBit(int value)
        {
            int msb = 0;
            // Arithmetic shifting never brings a negative value to 0, so negatives count shifts
            // until -1: -8 goes to -4, -2, -1 and returns 3. Positives count shifts until 0: 8
            // returns 4. Zero returns 0.
            if (value < 0)
            {
                while (value < -1)
                {
                    value >>= 1;
                    msb++;
                }
            }
            else
            {
                while (value > 0)
                {
                    value >>= 1;
                    msb++;
                }
            }

            return msb;
        }

        public static int GetBitRange(int minValue, int maxValue)
        {
            return System.Math.Max(GetMostSignificantBit(minValue), GetMostSignificantBit(maxValue));
        }

        public static int GetBitShiftFromInt32ToInt16(int minValue, int maxValue)
        {
            var greaterBitRangeOfStream = System.Math.Max(GetMostSignificantBit(minValue), GetMostSignificantBit(maxValue));
            // Leaves 15 magnitude bits for a short: a max of 100000 needs 17 bits, which gives a
            // shift of 2, and 100000 >> 2 = 25000 fits.
            return greaterBitRangeOfStream > 15 ? greaterBitRangeOfStream - 15 : 0;
        }

        public static int GetBitShiftFromInt32ToInt24(int minValue, int maxValue)
        {
            var greaterBitRangeOfStream = System.Math.Max(GetMostSignificantBit(minValue), GetMostSignificantBit(maxValue));
            // Same idea with a 24-bit threshold: a value needing 26 bits gives a shift of 2, and
            // values needing 24 or fewer give 0.
            return greaterBitRangeOfStream > 24 ? greaterBitRangeOfStream - 24 : 0;
        }

        public static short[] MapValuesFrom24BitTo16Bit(int[] unshiftedValues, double streamMax, double streamMin)
        {
            // Tests run from the largest threshold down, so the first match is the smallest shift
            // from 0 to 8 that brings the bounds into 16 bits. For example, streamMax 300000 is at
            // least 2^18 but below 2^19, giving shift 4, and 300000 >> 4 = 18750. Any bound at or
            // beyond 2^22 uses 8.
            if (streamMax >= System.Math.Pow(2, 22) || streamMin < -System.Math.Pow(2, 22))
            {
                return ShiftingBits(unshiftedValues, 8);
            }

            if (streamMax >= System.Math.Pow(2, 21) || streamMin < -System.Math.Pow(2, 21))
            {
                return ShiftingBits(unshiftedValues, 7);
            }

            if (streamMax >= System.Math.Pow(2, 20) || streamMin < -System.Math.Pow(2, 20))
            {
                return ShiftingBits(unshiftedValues, 6);
            }

            if (streamMax >= System.Math.Pow(2, 19) || streamMin < -System.Math.Pow(2, 19))
            {
                return ShiftingBits(unshiftedValues, 5);
            }

            if (streamMax >= System.Math.Pow(2, 18) || streamMin < -System.Math.Pow(2, 18))
            {
                return ShiftingBits(unshiftedValues, 4);
            }

            if (streamMax >= System.Math.Pow(2, 17) || streamMin < -System.Math.Pow(2, 17))
            {
                return ShiftingBits(unshiftedValues, 3);
            }

            if (streamMax >= System.Math.Pow(2, 16) || streamMin < -System.Math.Pow(2, 16))
            {
                return ShiftingBits(unshiftedValues, 2);
            }

            if (streamMax >= System.Math.Pow(2, 15) || streamMin < -System.Math.Pow(2, 15))
            {
                return ShiftingBits(unshiftedValues, 1);
            }
            else
            {
                return ShiftingBits(unshiftedValues, 0);
            }
        }

        public static System.Tuple<double, double> ScalingADCtoMilliVoltWithAdcScaleFactor(long conversionFactor, Branelor.DataStream.Unit unit, int adZero, int adcScaleFactor)
        {
            if (unit.Type == Branelor.DataStream.enUnit.Electr_PotentialDifference)
            {
                // Adding 3 to the power-of-ten exponent rescales to millivolts: exponent -6 with
                // conversionFactor 1 gives 10^-3 millivolts per count.
                var exponent = unit.Exponent + 3;
                var scalingFactor = conversionFactor * System.Math.Pow(10, exponent);
                // The offset is taken before the 2^adcScaleFactor multiplication, so it is not
                // scaled by it: adZero 100 with factor 0.001 gives an offset of -0.1.
                var offset = -adZero * scalingFactor;
                scalingFactor *= System.Math.Pow(2, adcScaleFactor);

                return new System.Tuple<double, double>(scalingFactor, offset);
            }
            // Any other unit type ends in a NotSupportedException.
            var errorMsg = "Expected a unit of eclectrical potential difference (like Volt) to convert the scaling factor but found: " + unit.Type.ToString() + "!";
            throw new System.NotSupportedException(errorMsg);
        }

        /// <summary>
        /// Same result as the method above, but without the power-of-two factor.
        /// </summary>
        public static System.Tuple<double, double> ScalingADCtoMilliVoltWithFixRange(long conversionFactor, Branelor.DataStream.Unit unit, int adZero)
        {
            if (unit.Type == Branelor.DataStream.enUnit.Electr_PotentialDifference)
            {
                var exponent = unit.Exponent + 3;
                var scalingFactor = conversionFactor * System.Math.Pow(10, exponent);
                var offset = -adZero * scalingFactor;

                return new System.Tuple<double, double>(scalingFactor, offset);
            }
            var errorMsg = "Expected a unit of eclectrical potential difference (like Volt) to convert the scaling factor but found: " + unit.Type.ToString() + "!";
            throw new System.NotSupportedException(errorMsg);
        }
    }
}
