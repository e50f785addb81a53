/*
 * Parses incoming RMC sentences and builds outgoing ones. The string constructor splits the raw
 * text, rebuilds the fix time from the date and time fields, and converts the degree-minute
 * position into a WGS84Point. The value constructor does the reverse through the shared
 * NMEASentence helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bravetec.Commons.GPS.NMEA
{
    public class RMC : NMEASentence
    {
        #region Constants

        public const int TIME_INDEX = 1;
        public const int FIX_INDEX = 2;
        public const int LATITUDE_ANGLE_INDEX = 3;
        public const int LATITUDE_DIRECTION_INDEX = 4;
        public const int LONGITUDE_ANGLE_INDEX = 5;
        public const int LONGITUDE_DIRECTION_INDEX = 6;
        public const int SPEED_INDEX = 7;
        public const int TRACK_ANGLE_INDEX = 8;
        public const int DATE_INDEX = 9;
        public const int MAGNETIC_VARIATION_VALUE_INDEX = 10;
        public const int MAGNETIC_VARIATION_DIRECTION_VALUE = 11;
        public const int CHECKSUM_INDEX = 12;
        public const int FIELDS_COUNT = 13;

        public const string FIX_ACTIVE_VALUE = "A";
        public const string FIX_VOID_VALUE = "V";

        #endregion

        #region Fields

        public readonly DateTime FixDateTime;
        public readonly bool Fix;
        public readonly WGS84Point Position;
        public readonly decimal Speed;
        public readonly decimal TrackAngle;
        public readonly decimal MagneticVariation;

        #endregion

		#region Constructors
		public RMC(string rawSentence)
		{
			setRawSentence(rawSentence);
			string[] fields, fieldsWithLast;
			// fields[0] keeps the "$GPRMC" prefix. The last comma field still holds the checksum,
			// as in "W*6A".
			fields = rawSentence.Split(',');
			fieldsWithLast = new string[fields.Length + 1];
			fields.CopyTo(fieldsWithLast, 0);
			// The last field is split at '*' into two slots, so "W*6A" becomes "W" and "6A", and
			// the array ends one slot longer. If there is no '*', the final slot stays null and
			// the checksum parse below throws.
			fields[fields.Length - 1].Split('*').CopyTo(fieldsWithLast, fields.Length - 1);

			// FIELDS_COUNT (13) means 12 comma-separated fields plus the checksum.
			if (fieldsWithLast.Length < FIELDS_COUNT)
			{
				throw new ArgumentException("[" + rawSentence + "] is not a valid NMEA RMC sentence: not enough fields");
			}

			// remove 1/100s
			if (fieldsWithLast[TIME_INDEX].Contains("."))
			{
				// Truncating through int drops the hundredths; the six-digit format puts back the
				// leading zeros, so "003015.00" becomes "003015".
				fieldsWithLast[TIME_INDEX] = ((int)Math.Truncate(decimal.Parse(fieldsWithLast[TIME_INDEX], CultureInfo.InvariantCulture.NumberFormat))).ToString("000000");
			}

			// date management
			string qDate = fieldsWithLast[DATE_INDEX];

			// Append a '0' sometimes missing by the device
			if (qDate.Length == 5) qDate = "0" + qDate;

			// Inserting "20" at index 4 turns ddMMyy into ddMM20yy, so years are read as
			// 2000–2099. An empty date field makes this Insert throw.
			qDate = qDate.Insert(4, "20");
			string qTime = fieldsWithLast[TIME_INDEX];

			// Append a '0' sometimes missing by the device
			if (qTime.Length == 5) qTime = "0" + qTime;

			// Both parts must now be exactly ddMMyyyy and HHmmss. Otherwise ParseExact throws
			// FormatException.
			FixDateTime = DateTime.ParseExact(qDate + qTime, "ddMMyyyyHHmmss",
				CultureInfo.InvariantCulture);

			// Any value other than "A", including an empty field, counts as no fix.
			Fix = fieldsWithLast[FIX_INDEX] == FIX_ACTIVE_VALUE;

			// The hemisphere letter becomes a leading minus, and WGS84Point converts the
			// degree-minute value to decimal degrees. For example, "4730.5" with "S" gives about
			// -47.5083.
			Position = new WGS84Point((fieldsWithLast[LATITUDE_DIRECTION_INDEX] == SOUTH ? "-" : "") + fieldsWithLast[LATITUDE_ANGLE_INDEX],
				(fieldsWithLast[LONGITUDE_DIRECTION_INDEX] == WEST ? "-" : "") + fieldsWithLast[LONGITUDE_ANGLE_INDEX],
				CultureInfo.InvariantCulture.NumberFormat, PointFormat.DegreesMinutes);

			// Empty optional fields leave Speed, TrackAngle and MagneticVariation at 0.
			if (fieldsWithLast[SPEED_INDEX].Length > 0)
			{
				Speed = decimal.Parse(fieldsWithLast[SPEED_INDEX], CultureInfo.InvariantCulture.NumberFormat);
			}

			if (fieldsWithLast[TRACK_ANGLE_INDEX].Length > 0)
			{
				TrackAngle = decimal.Parse(fieldsWithLast[TRACK_ANGLE_INDEX], CultureInfo.InvariantCulture.NumberFormat);
			}

			if (fieldsWithLast[MAGNETIC_VARIATION_VALUE_INDEX].Length > 0)
			{
				MagneticVariation = decimal.Parse(fieldsWithLast[MAGNETIC_VARIATION_VALUE_INDEX], CultureInfo.InvariantCulture.NumberFormat);
			}

			// The checksum is read from the hex digits after '*'.
			Checksum = byte.Parse(fieldsWithLast[fieldsWithLast.Length - 1], NumberStyles.HexNumber);
		}

		public RMC(DateTime fixDateTime, bool fix, WGS84Point position, decimal speed, decimal trackAngle, decimal magneticVariation)
		{
			FixDateTime = fixDateTime;
			Fix = fix;
			Position = position;
			Speed = speed;
			TrackAngle = trackAngle;
			MagneticVariation = magneticVariation;

			// There are 12 slots for indexes 0–11. The checksum is appended by setRaw, not stored
			// here.
			string[] fields = new string[CHECKSUM_INDEX];
			fields[0] = "GPRMC";
			fields[TIME_INDEX] = fixDateTime.ToString(TimePattern);
			fields[FIX_INDEX] = fix ? FIX_ACTIVE_VALUE : FIX_VOID_VALUE;
			NMEASentence.fillPosition(position, fields, LATITUDE_ANGLE_INDEX, LATITUDE_DIRECTION_INDEX, LONGITUDE_ANGLE_INDEX, LONGITUDE_DIRECTION_INDEX);
			// Speed, track angle and magnetic variation are all rounded to one decimal and use '.'
			// as the separator.
			fields[SPEED_INDEX] = Math.Round(speed, 1).ToString(CultureInfo.InvariantCulture.NumberFormat);
			fields[TRACK_ANGLE_INDEX] = Math.Round(trackAngle, 1).ToString(CultureInfo.InvariantCulture.NumberFormat);
			// The date goes in its own field as ddMMyy, separate from the HHmmss time at
			// TIME_INDEX.
			fields[DATE_INDEX] = fixDateTime.ToString(DatePattern);
			fields[MAGNETIC_VARIATION_VALUE_INDEX] = Math.Round(magneticVariation, 1).ToString(CultureInfo.InvariantCulture.NumberFormat);
			// The direction is always "W", whatever the sign of magneticVariation.
			fields[MAGNETIC_VARIATION_DIRECTION_VALUE] = WEST;
			// This runs after every slot is filled, because the checksum covers the joined fields.
			setRaw(fields);
		}
		#endregion
	}
}
