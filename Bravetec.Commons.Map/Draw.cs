using System;
using System.Drawing;

namespace Bravetec.Commons.Map
{
	/// <summary>
	/// A set of methods to repertory calculations linked to draw such as angles etc.
	/// </summary>
	public class Draw
	{
		/// <summary>
		/// Gets the angle between the two points specified.
		/// </summary>
		/// <param name="from">Original point (angle degrees from 0 to 360.
		///		0 means northward, going right).</param>
		public static double GetSegmentAngle(Point from, Point to)
		{
			// Handles vertical segments without dividing by zero. Identical points fall through to
			// 270.
			if (to.X == from.X)
				return to.Y > from.Y ? 90 : 270;
			// Atan returns (−90°, 90°). Rightward segments are wrapped into [0, 360), leftward
			// ones are shifted into (90, 270). Example: (0,0)→(−1,1) gives 180 − 45 = 135.
			double result = RadianToDegree(Math.Atan((double)(to.Y - from.Y) / (double)(to.X - from.X)));
			if (to.X > from.X)
				return (360 + result) % 360;
			else
				return 180 + result;
		}

		/// <summary>
		/// Gets the point on the straight line(from, to) that is the most distance-closed
		/// to the point specified. distance is selected as a norm: thus a point outside of
		/// the straight line (from, to) is found if the distance is in order to exceed the point
		/// "to" of the line (from, to).
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="distance"></param>
		public static Point PointOnSegmentFromStart(Point from, Point to, float distance)
		{
			// A sign of −1 on an equal coordinate has no effect, because that axis's factor is
			// zero. from and to must differ, or the factors divide zero by zero.
			int signX = to.X > from.X ? 1 : -1;
			int signY = to.Y > from.Y ? 1 : -1;
			// A distance longer than the segment continues past `to`. Example: (0,0)→(3,4) at
			// distance 10 gives (6,8).
			float asbcissaFactor = distance * Math.Abs(to.X - from.X) / Distance(from, to);
			float ordinateFactor = distance * Math.Abs(to.Y - from.Y) / Distance(from, to);
			// Math.Round with no mode rounds midpoints to even.
			return new Point(
				(int)Math.Round(from.X + signX * asbcissaFactor, 0),
				(int)Math.Round(from.Y + signY * ordinateFactor, 0));
		}

		/// <summary>
		/// Gets the angle of the point "point" between the extist from previousPoint
		/// to point, and the exist from point to NextPoint.
		/// </summary>
		/// <returns>
		/// angle in degree (from 0 to 360)
		/// </returns>
		public static double GetTangentOnPoint(Point previousPoint, Point point, Point nextPoint)
		{
			// angle2 points from point back toward previousPoint, and angle1 points toward
			// nextPoint.
			double angle2 = (GetSegmentAngle(previousPoint, point) + 180) % 360;
			double angle1 = GetSegmentAngle(point, nextPoint);
			
			// Angle d'incpidence
			double deltaAngle = angle2 - angle1;
			// Half of the supplement of the smaller angle between the two directions.
			double angleDiff = (180 - (Math.Abs(deltaAngle) > 180 ? 360 - Math.Abs(deltaAngle) : Math.Abs(deltaAngle))) / 2;

			// The sign of the turn decides which side of angle1 the tangent lies on. Example:
			// (−1,0),(0,0),(0,1) gives angle1 90, angleDiff 45, tangent 45.
			double angle = (deltaAngle + 360) % 360 > 180 ? angle1 + angleDiff : angle1 - angleDiff;

			return (angle + 360) % 360;
		}

		/// <summary>
		/// Gets a point which is positionned at specified distance from fromPoint, in the
		/// direction of directionAngle.
		/// </summary>
		public static Point PointInDirection(Point fromPoint, double directionAngle, float atDistance)
		{
			// The signs are taken per quadrant and applied to |cos| and |sin|, so directionAngle
			// is expected in [0, 360). Example: 135° at distance 10 from (0,0) gives (−7,7).
			int directionX = (directionAngle + 270) % 360 < 180 ? -1 : 1;
			int directionY = (directionAngle + 360) % 360 > 180 ? -1 : 1;

			return new Point(
				(int)Math.Round(fromPoint.X + directionX * atDistance * Math.Abs(Math.Cos(DegreeToRadian(directionAngle))), 0),
				(int)Math.Round(fromPoint.Y + directionY * atDistance * Math.Abs(Math.Sin(DegreeToRadian(directionAngle))), 0));
		}

		/// <summary>
		/// Gets the distance between two points at the mathematical sense.
		/// </summary>
		public static float Distance(Point p1, Point p2)
		{
			return (float)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
		}

		/// <summary>
		/// Transforms angle to degree from radian.
		/// </summary>
		public static double RadianToDegree(double angleRadian)
		{
			return angleRadian / Math.PI * 180;
		}

		/// <summary>
		/// Transforms angle to radian from degree.
		/// </summary>
		public static double DegreeToRadian(double angleDegree)
		{
			return angleDegree * Math.PI / 180;
		}
	}
}
