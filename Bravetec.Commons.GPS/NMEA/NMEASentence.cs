/*
 * Base class for NMEA sentences. It holds the raw "$…*hh" text and its XOR checksum, and provides
 * helpers that subclasses call to format fields. Subclasses fill a string array of fields and then
 * call setRaw, which joins the fields, calculates the checksum and stores the finished sentence.
 */
using System;
using System.Text;
using System.Globalization;

namespace Bravetec.Commons.GPS.NMEA
{
    public class NMEASentence
    {
        #region Constants

        /// <summary>
        /// These patterns are static fields, not constants, so changing them affects every sentence
        /// built afterwards.
        /// </summary>
        public static string DatePattern = "ddMMyy";
        public static string TimePattern = "HHmmss";
        public static string EndOfSentence = "\r\n";

        public const string EAST = "E";
        public const string NORTH = "N";
        public const string WEST = "W";
        public const string SOUTH = "S";

        #endregion

        #region Fields

        private byte checksum;
        private string rawSentence;

        #endregion

        #region Properties

        public byte Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        public string RawSentence
        {
            get { return rawSentence; }
        }

        #endregion

        #region Methods

        protected void setRawSentence(string value)
        {
            rawSentence = value;
        }

        /// <summary>
        /// Joins the fields with commas and leaves out the '$' and '*'. The checksum therefore
        /// covers only the text between them. For example, the fields "A" and "B" give "A,B", then
        /// 0x41 ^ 0x2C ^ 0x42 = 0x2F, and the result is "$A,B*2F".
        /// </summary>
        protected void setRaw(string[] fields)
        {
            string buffer = "";
            for (int i = 0; i < fields.Length; i++)
            {
                buffer += (i == 0 ? "" : ",") + fields[i];
            }

            calculateChecksum(buffer);

            // The checksum is written as two uppercase hex digits.
            rawSentence = "$" + buffer + "*" + checksum.ToString("X2");
        }

        protected void calculateChecksum(string raw)
        {
            // Starting at 0 and XOR-ing each character as a byte gives the standard NMEA checksum.
            // An empty string gives 0.
            checksum = 0;
            for (int i = 0; i < raw.Length; i++)
            {
                // caution: byte type is necessary
                checksum ^= (byte)raw[i];
            }
        }

		protected static void fillPosition(WGS84Point position, string[] fields, int latitudeAngleIndex, int latitudeDirectionIndex, int longitudeAngleIndex, int longitudeDirectionIndex)
		{
			// The absolute value is converted, so the sign is expressed only by the direction
			// letter. Latitude -47.5 becomes 4730 (47° 30') with "S". The value is rounded to
			// three decimals and uses '.' as the separator.
			fields[latitudeAngleIndex] = Math.Round(GPSFormat.Convert(Math.Abs(position.Latitude), PointFormat.Degrees, PointFormat.DegreesMinutes), 3)
				.ToString(CultureInfo.InvariantCulture.NumberFormat);
			fields[latitudeDirectionIndex] = position.Latitude < 0 ? SOUTH : NORTH;
			fields[longitudeAngleIndex] = Math.Round(GPSFormat.Convert(Math.Abs(position.Longitude), PointFormat.Degrees, PointFormat.DegreesMinutes), 3)
				.ToString(CultureInfo.InvariantCulture.NumberFormat);
			fields[longitudeDirectionIndex] = position.Longitude < 0 ? WEST : EAST;
		}

        protected static string formatDecimal(decimal value)
        {
            return formatDecimal(value, 1);
        }

        protected static string formatDecimal(decimal value, int precision)
        {
            // The invariant culture keeps '.' as the decimal separator, as NMEA requires.
            return Math.Round(value, precision).ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        #endregion
    }
}
