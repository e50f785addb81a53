/*
 * Builds an outgoing GGA fix sentence from values. The constructor stores each value in a public
 * readonly field, formats the values into an ordered field array using the index constants, and
 * lets NMEASentence.setRaw join the fields and add the checksum.
 */
using System;

namespace Bravetec.Commons.GPS.NMEA
{
    public class GGA : NMEASentence
    {
        #region Constants

        public const int TIME_INDEX = 1;
        public const int LATITUDE_ANGLE_INDEX = 2;
        public const int LATITUDE_DIRECTION_INDEX = 3;
        public const int LONGITUDE_ANGLE_INDEX = 4;
        public const int LONGITUDE_DIRECTION_INDEX = 5;
        public const int FIX_QUALITY_INDEX = 6;
        public const int SATTELITES_COUNT_INDEX = 7;
        public const int HORIZONTAL_DILUTION_INDEX = 8;
        public const int ALTITUDE_VALUE_INDEX = 9;
        public const int ALTITUDE_UNIT_INDEX = 10;
        public const int HEIGHT_OF_GEOID_VALUE_INDEX = 11;
        public const int HEIGHT_OF_GEOID_UNIT_INDEX = 12;
        public const int DGPS_UPDATE_TIME_INDEX = 13;
        public const int DGPS_STATION_ID_INDEX = 14;
        public const int CHECKSUM_INDEX = 15;
        public const int FIELDS_COUNT = 16;

        #endregion

        #region Fields

        public readonly DateTime FixDateTime;
        public readonly WGS84Point Position;
        public readonly FixQuality FixQuality;
        public readonly int SatellitesCount;
        public readonly decimal Hdop;
        public readonly decimal Altitude;
        public readonly string AltitudeUnit;
        public readonly decimal GeoidHeight;
        public readonly string GeoidHeightUnit;
        public readonly int DgpsLastUpdateTime;
        public readonly int DgpsStationId;

        #endregion

		#region Constructors
		public GGA(DateTime fixDateTime, WGS84Point position, FixQuality fixQuality,
			int satellitesCount, decimal hdop, decimal altitude, string altitudeUnit, decimal geoidHeight,
			string geoidHeightUnit, int dgpsLastUpdateTime, int dgpsStationId)
		{
			FixDateTime = fixDateTime;
			Position = position;
			this.FixQuality = fixQuality;
			SatellitesCount = satellitesCount;
			Hdop = hdop;
			Altitude = altitude;
			AltitudeUnit = altitudeUnit;
			GeoidHeight = geoidHeight;
			GeoidHeightUnit = geoidHeightUnit;
			DgpsLastUpdateTime = dgpsLastUpdateTime;
			DgpsStationId = dgpsStationId;

			// The array has CHECKSUM_INDEX (15) slots, covering indexes 0–14. The checksum is not
			// a field; setRaw appends it after '*'.
			string[] fields = new string[CHECKSUM_INDEX];
			fields[0] = "GPGGA";
			// TimePattern gives a six-digit HHmmss string, so the date part of fixDateTime is not
			// written.
			fields[TIME_INDEX] = fixDateTime.ToString(TimePattern);
			// Fills all four position slots. Each angle is written in degree-minute form without a
			// sign, and the sign is carried by the N/S and E/W letter.
			NMEASentence.fillPosition(position, fields, LATITUDE_ANGLE_INDEX, LATITUDE_DIRECTION_INDEX, LONGITUDE_ANGLE_INDEX, LONGITUDE_DIRECTION_INDEX);
			// The enum's integer value is written, so GpsFix becomes "1".
			fields[FIX_QUALITY_INDEX] = ((int)fixQuality).ToString();
			fields[SATTELITES_COUNT_INDEX] = satellitesCount.ToString();
			// The dilution and both heights are rounded to one decimal and use '.' as the decimal
			// separator, whatever the culture.
			fields[HORIZONTAL_DILUTION_INDEX] = NMEASentence.formatDecimal(hdop);
			fields[ALTITUDE_VALUE_INDEX] = NMEASentence.formatDecimal(altitude);
			fields[ALTITUDE_UNIT_INDEX] = altitudeUnit;
			fields[HEIGHT_OF_GEOID_VALUE_INDEX] = NMEASentence.formatDecimal(geoidHeight);
			fields[HEIGHT_OF_GEOID_UNIT_INDEX] = geoidHeightUnit;
			// Zero or a negative value means no DGPS data and leaves the field empty. The same
			// rule applies to the station id below.
			if (dgpsLastUpdateTime > 0)
				fields[DGPS_UPDATE_TIME_INDEX] = dgpsLastUpdateTime.ToString();
			else fields[DGPS_UPDATE_TIME_INDEX] = "";

			if (dgpsStationId > 0)
                fields[DGPS_STATION_ID_INDEX] = dgpsStationId.ToString();
			else fields[DGPS_STATION_ID_INDEX] = "";
			// This must come after every slot is filled, because the checksum is calculated over
			// the joined text.
			setRaw(fields);
		}
		#endregion
	}
}
