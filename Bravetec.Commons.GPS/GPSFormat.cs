/*
 * Converts between decimal-degree, degree-minute and degree-minute-second coordinate encodings and
 * prints a coordinate as readable text. Convert turns the input into its absolute value, splits it
 * into degrees, minutes and seconds, builds the target encoding, and then puts the original sign
 * back. WGS84FloatToString takes decimal degrees and writes degrees, minutes and rounded seconds,
 * with the sign shown only on the degrees.
 */
using System;
using System.Globalization;

namespace Bravetec.Commons.GPS
{
    public class GPSFormat
    {
        public static string WGS84FloatToString(decimal coordinate)
        {
            return WGS84FloatToString(coordinate, 3);
        }

        public static string WGS84FloatToString(decimal coordinate, int secondsPrecision)
        {
            // Only the degrees keep the sign, even when they are 0. Minutes and seconds come from
            // the absolute value; for example, -47.5 gives "-47° 30' 0" and -0.5 "-0° 30' 0".
            string result = (coordinate < 0 ? "-" : "") + Math.Truncate(Math.Abs(coordinate)) + "° ";
            decimal separated = Math.Abs(coordinate) - Math.Truncate(Math.Abs(coordinate));
            decimal minutes = separated * 60;
            result += Math.Truncate(minutes) + "' ";
            decimal seconds = (minutes - Math.Truncate(minutes)) * 60;
            // The seconds are printed in the current culture, and its decimal separator is then
            // replaced by a double quote. So 12.345 seconds is written as 12"345.
            result += Math.Round(seconds, secondsPrecision).ToString().Replace(
                CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "\"");
            return result;
        }

        /// <summary>
        /// Convert a coordinate in different formats: D, DMM, DMMSSS
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="fromFormat"></param>
        /// <param name="toFormat"></param>
        /// <returns></returns>
        public static decimal Convert(decimal angle, PointFormat fromFormat, PointFormat toFormat)
        {
            // Returning early here skips the default branches, so an unsupported format still
            // passes through when both formats are the same.
            if (fromFormat == toFormat)
            {
                return angle;
            }

            decimal minutes = 0;
            decimal degrees = 0;
            decimal seconds = 0;
            // Each source encoding is decoded from the absolute value. The DegreesMinutesSeconds
            // encoding 473015 gives seconds 15, minutes 15/60 + 30 = 30.25, and degrees 47 +
            // 30.25/60 ≈ 47.5042. The DegreesMinutes encoding 4730.5 gives minutes 30.5 and
            // degrees ≈ 47.5083. Degrees 47.5 gives minutes 2850 % 60 = 30.
            switch (fromFormat)
            {
                case (PointFormat.DegreesMinutesSeconds):
                    seconds = Math.Abs(angle) % 100;
                    minutes = (seconds / 60) + ((int)(Math.Abs(angle) / 100) % 100);
                    degrees = Math.Truncate(Math.Abs(angle) / 10000) + minutes / 60;
                    break;
                case (PointFormat.DegreesMinutes):
                    minutes = Math.Abs(angle) % 100;
                    seconds = (minutes * 60) % 60;
                    degrees = Math.Truncate(Math.Abs(angle) / 100) + minutes / 60;
                    break;
                case (PointFormat.Degrees):
                    degrees = Math.Abs(angle);
                    minutes = (degrees * 60) % 60;
                    seconds = (minutes * 60) % 60;
                    break;
                    
                default:
                    throw new InvalidOperationException("Convertion from [" + fromFormat + "] is not supported");
            }

            // The sign comes only from the input angle and is applied once to the rebuilt value.
            // This is why every branch above works on Math.Abs.
            int coef = (angle < 0) ? -1 : 1;
            switch (toFormat)
            {
                case (PointFormat.Degrees):
                    return degrees * coef;

                case (PointFormat.DegreesMinutes):
                    // Minutes keep their fraction. Degrees 47.5083 becomes 47*100 + 30.5 = 4730.5,
                    // which is the inverse of the DegreesMinutes decoding above.
                    return (Math.Truncate(degrees) * 100 + minutes) * coef;

                case (PointFormat.DegreesMinutesSeconds):
                    return (Math.Truncate(degrees) * 10000
                        + Math.Truncate(minutes) * 100 + seconds) * coef;

                default:
                    throw new InvalidOperationException("Convertion to [" + toFormat + "] is not supported");
            }
        }
    }
}
