using System;
using System.Text;
using System.Drawing;

namespace Bravetec.Commons.GPS
{
	/// <summary>
	/// Immutable point. Latitude and Longitude are always held in decimal degrees, whatever format
	/// was passed in; Format only records the input format.
	/// </summary>
	public class WGS84Point
	{
		/// <summary>
		/// Mean Earth radius in metres on a spherical model. Every distance and speed result scales
		/// with it.
		/// </summary>
		private const int EARTH_RADIUS = 6371000;

		/// <summary>
		/// expressed in DD (degrees decimal)
		/// </summary>
		public readonly decimal Latitude;
		/// <summary>
		/// expressed in DD (degrees decimal)
		/// </summary>
		public readonly decimal Longitude;

        /// <summary>
        /// original format of passed values
        /// </summary>
        public readonly PointFormat Format;

		/// <summary>
		/// Constructs a WGS84Point
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		/// <param name="format"></param>
        public WGS84Point(decimal latitude, decimal longitude, PointFormat format)
		{
            // Convert keeps the sign of each axis, so south and west stay negative after
            // conversion.
            Latitude = GPSFormat.Convert(latitude, format, PointFormat.Degrees);
            Longitude = GPSFormat.Convert(longitude, format, PointFormat.Degrees);
            Format = format;
		}

		/// <summary>
		/// Constructs a WGS84Point in DD (degrees decimal) format
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		public WGS84Point(decimal latitude, decimal longitude)
            : this(latitude, longitude, PointFormat.Degrees)
		{
		}

		/// <summary>
		/// Constructs a WGS84Point in DD (degrees decimal) format (not lat/lon).
        /// Converts a string to a coordinate using the culture of the given culture. 
        /// For coordinate of long lat 47,3 -> must pass SystemCulture, -47,3 -> InvariantCulture
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		public WGS84Point(string latitude, string longitude, IFormatProvider numberProvider)
            : this(decimal.Parse(latitude, numberProvider), decimal.Parse(longitude, numberProvider), PointFormat.Degrees)
		{
		}

        /// <summary>
        /// Constructs a WGS84Point in the given format.
        /// Converts a string to a coordinate using the culture of the given culture. 
        /// For coordinate of long lat 47,3 -> must pass SystemCulture, -47,3 -> InvariantCulture
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public WGS84Point(string latitude, string longitude, IFormatProvider numberProvider, PointFormat format)
            : this(decimal.Parse(latitude, numberProvider), decimal.Parse(longitude, numberProvider), format)
        {
        }

		/// <summary>
		/// Constructs a WGS84Point given an original point, a distance and a bearing (direction)
		/// </summary>
		/// <param name="point"></param>
		/// <param name="distance"></param>
		/// <param name="bearing"></param>
		public WGS84Point(WGS84Point point, int distance, double bearing)
		{
            // Destination point on a sphere. distance / EARTH_RADIUS is the angular distance in
            // radians, and bearing is in degrees clockwise from north. Example: 111195 m at
            // bearing 0 from (0, 0) gives a latitude of about 1°.
            double latitude = Math.Asin(
                Math.Sin(deg2rad(point.Latitude)) * Math.Cos(distance / (double)EARTH_RADIUS) +
                Math.Cos(deg2rad(point.Latitude)) * Math.Sin(distance / (double)EARTH_RADIUS) * 
                Math.Cos(deg2rad(bearing)));

            // This uses the new latitude computed above, so it must come after it. Format is not
            // set in this constructor, so it keeps its default, Degrees.
            double longitude = deg2rad(point.Longitude) + Math.Atan2(
                Math.Sin(deg2rad(bearing)) * Math.Sin(distance / (double)EARTH_RADIUS) * 
                Math.Cos(deg2rad(point.Latitude)), Math.Cos(distance / (double)EARTH_RADIUS) -
                Math.Sin(deg2rad(point.Latitude)) * Math.Sin(latitude));
            
            Latitude = Convert.ToDecimal(rad2deg(latitude));
            Longitude = Convert.ToDecimal(rad2deg(longitude));
		}

		/// <summary>
		/// Gets the distance between this point and the given one (in meters), as the crow flies
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public double DistanceTo(WGS84Point point)
		{
            // Spherical law of cosines. Example: two points 1° of latitude apart on the same
            // meridian give about 111195 m. Rounding can push the cosine just above 1 for very
            // close points, so it is held at 1.
            double distance = Math.Acos(Math.Min(1, Math.Sin(deg2rad(Latitude)) * Math.Sin(deg2rad(point.Latitude)) + Math.Cos(deg2rad(Latitude)) * Math.Cos(deg2rad(point.Latitude)) * Math.Cos(deg2rad(point.Longitude - Longitude)))) * EARTH_RADIUS;

            return distance;
		}

		/// <summary>
		/// Gets the distances between this point and the given one (in meters), according to each axis
		/// </summary>
		/// <param name="point"></param>
		/// <returns>a point which coordinates are the distances on each axis. These distances are in meters. The
		/// X attribute is the distance on longitude axis, the Y attribute is the distance on latitude axis.
		/// </returns>
		public Point DistancesTo(WGS84Point point)
		{
            Point result = new Point();
            // Y keeps this longitude, so it is measured along a meridian. X keeps this latitude,
            // so it is measured along this point's parallel. Both are unsigned and rounded to
            // whole metres.
            result.Y = Convert.ToInt32(this.DistanceTo(new WGS84Point(point.Latitude, this.Longitude))); // latitude
            result.X = Convert.ToInt32(this.DistanceTo(new WGS84Point(this.Latitude, point.Longitude))); // longitude
			return result;
		}

		/// <summary>
		/// Gets the bearing from this point to the passed one.
		/// </summary>
		/// <param name="point"></param>
		/// <returns>the bearing in decimal degrees</returns>
		public double BearingTo(WGS84Point point)
		{
			double x = Math.Sin(deg2rad(point.Longitude - this.Longitude)) * Math.Cos(deg2rad(point.Latitude));
			double y = Math.Cos(deg2rad(Latitude)) * Math.Sin(deg2rad(point.Latitude)) -
				Math.Sin(deg2rad(Latitude)) * Math.Cos(deg2rad(point.Latitude)) * Math.Cos(deg2rad(point.Longitude - Longitude));

			// Atan2 returns -180..180 degrees. Adding 360 and taking the remainder maps the result
			// into [0, 360); for example, -90 becomes 270.
			return (rad2deg(Math.Atan2(x, y)) + 360) % 360;
		}

		/// <summary>
		/// Gets the bearing from passed point to this one.
		/// </summary>
		/// <param name="point"></param>
		/// <returns>the bearing in decimal degrees</returns>
		public double BearingFrom(WGS84Point point)
		{
            // This is the opposite direction of BearingTo; for example, 270 becomes 90.
            return (BearingTo(point) + 180) % 360;
		}
		/// <summary>
		/// Gets the average speed from the passed point to this one.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="time">the time between the two points in seconds</param>
		/// <returns>the speed in km/h</returns>
		public double SpeedFrom(WGS84Point point, int time)
		{
			// Metres per second times 3.6 gives km/h; for example, 1000 m in 60 s gives 60 km/h. A
			// time of zero gives Infinity or NaN, not an exception.
			return (this.DistanceTo(point) * 3.6) / time;
		}

        /// <summary>
		/// Gets a string with the following format: " g° 'min" N/S , "' W/E
        /// </summary>
        /// <returns>a string</returns>
        public override string ToString()
        {
            // A value of exactly zero prints as S or W, because only a strictly positive value
            // gives N or E.
            return GPSFormat.WGS84FloatToString(Latitude) + " " + (Latitude > 0 ? "N" : "S") + ", "
                + GPSFormat.WGS84FloatToString(Longitude) + " " + (Longitude > 0 ? "E" : "W");
        }

        /// <summary>
        /// Converts a angle expressed in degrees to one expressed in radians
        /// </summary>
        /// <param name="deg">angle in degrees</param>
        /// <returns>angle in radians</returns>
		private double deg2rad(double deg)
		{
			return deg * Math.PI / 180.0;
		}

        /// <summary>
        /// Converts a angle expressed in degrees to one expressed in radians
        /// </summary>
        /// <param name="deg">angle in degrees</param>
        /// <returns>angle in radians</returns>
        private double deg2rad(decimal deg)
        {
            return deg2rad(decimal.ToDouble(deg));
        }

        /// <summary>
        /// Converts a angle expressed in radians to one expressed in degrees
        /// </summary>
        /// <param name="rad">angle in radians</param>
        /// <returns>angle in degrees</returns>
		private double rad2deg(double rad)
		{
			return rad / Math.PI * 180;
		}
	}

	public enum PointFormat
	{
        /// <summary>
        /// Format: (DD)
        /// </summary>
		Degrees,

        /// <summary>
        /// Format: (DDD)(m)(m)
        /// </summary>
		DegreesMinutes,

        /// <summary>
        /// Format: (DDD)(MM)(SS)
        /// </summary>
		DegreesMinutesSeconds
	}
}
