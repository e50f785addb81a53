using System;
using System.Drawing;

namespace Bravetec.Commons.Map
{
	/// <summary>
	/// Authorizes the geographic projections (does coordinate transformation).
	/// Bravetec GUILR is normalized to display coordinates this way:
	///   -90 →   90°N, 128 →   0°N, 262 →  90°N
	///  -180 → 180°W,   0 →   0°W, 180 → 180°E
	/// Display coordinates in Bravetec GUILR model are integers, this class uses
	/// floats in order to decipher more geographic points and thus, reduce
	/// rounding errors. Ex: The city of Bergen has -4678 as Y coordinates using
	/// GUILR display representation, so GUILR accuracy is ~ 90°N/128 = 0'42"/Y.
	/// the degrees representation of Y is 60.392181, thus 0.392181°/4678 = 0"3038515/Y,
	/// that's why using float in display coordinates reduces rounding-error.
	/// </summary>
	public class GeoTransformation
	{
		/// <summary>
		/// Far-left coordinates of displayed image.
		/// </summary>
		public readonly PointF TopLeftGeoprojection;

		/// <summary>
		/// Far-right coordinates of displayed image.
		/// </summary>
		public readonly PointF BottomRightGeoprojection;

		/// <summary>
		/// Far-left coordinates of displayed image rotated onto buffer.
		/// </summary>
		public readonly PointF RotatedTopLeftGeoprojection;

		/// <summary>
		/// Far-right coordinates of displayed image rotated onto buffer.
		/// </summary>
		public readonly PointF RotatedBottomRightGeoprojection;
		/// <summary>
		/// Width and height dimensions of displayed image.
		/// </summary>
		public readonly Size ImagePixel;

		/// <summary>
		/// Bird's-eye view rotation, in radians.
		/// </summary>
		public readonly double RotationAngleRadians;

		/// <summary>
		/// Perspective compression factor. From 1 to infinite.
		/// </summary>
		public readonly double VerticalCompression;

		/// <summary>
		/// Constructor for non-rotated GeoTransformation using floats.
		/// </summary>
		/// <param name="topLeftGeoprojection">Left-most point of original image, as a PointF.</param>
		/// <param name="bottomRightGeoprojection">Right-most point of original image, as a PointF.</param>
		/// <param name="imagePixel"></param>
		public GeoTransformation(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel)
		{
			// Non-rotated form. The Rotated* fields stay at their (0,0) default, and a zero
			// RotationAngleRadians keeps both conversions off the rotated path.
			TopLeftGeoprojection = topLeftGeoprojection;
			BottomRightGeoprojection = bottomRightGeoprojection;
			ImagePixel = imagePixel;
			RotationAngleRadians = 0;
			VerticalCompression = 1;
		}

		/// <summary>
		/// Constructor for non-rotated GeoTransformation using ints.
		/// </summary>
		/// <param name="topLeftGeoprojection">Left-most point of original image, as a Point.</param>
		/// <param name="bottomRightGeoprojection">Right-most point of original image, as a Point.</param>
		/// <param name="imagePixel"></param>
		public GeoTransformation(Point topLeftGeoprojection, Point bottomRightGeoprojection, Size imagePixel)
		{
			TopLeftGeoprojection = new PointF(topLeftGeoprojection.X, topLeftGeoprojection.Y);
			BottomRightGeoprojection = new PointF(bottomRightGeoprojection.X, bottomRightGeoprojection.Y);
			ImagePixel = imagePixel;
			RotationAngleRadians = 0;
			VerticalCompression = 1;
		}

		/// <summary>
		/// Constructor for horizontaly rotated GeoTransformation.
		/// </summary>
		/// <param name="topLeftGeoprojection">Left-most point of original image, as a PointF.</param>
		/// <param name="bottomRightGeoprojection">Right-most point of original image, as a PointF.</param>
		/// <param name="imagePixel"></param>
		/// <param name="rotationAngleDegrees">Angle in degrees between the south and the left side of the
		///		drawing zone. An angle of 0° places the south to the bottom of the drawing zone, angle
		///		increase to the left.</param>
		public GeoTransformation(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel, double rotationAngleDegrees)
		{
			TopLeftGeoprojection = topLeftGeoprojection;
			BottomRightGeoprojection = bottomRightGeoprojection;
			// Rotate subtracts TopLeftGeoprojection first, so the top-left corner always lands on
			// the origin of the rotated system.
			RotatedTopLeftGeoprojection = new PointF(0, 0);
			RotationAngleRadians = rotationAngleDegrees * Math.PI / 180;
			ImagePixel = imagePixel;
			VerticalCompression = 1;
			// Rotate reads RotationAngleRadians and TopLeftGeoprojection, so this must stay after
			// both are assigned.
			RotatedBottomRightGeoprojection = Rotate(BottomRightGeoprojection);
		}

		/// <summary>
		/// Constructor for horizontaly and verticaly rotated GeoTransformation.
		/// </summary>
		/// <param name="topLeftGeoprojection">Left-most point of original image, as a PointF.</param>
		/// <param name="bottomRightGeoprojection">Right-most point of original image, as a PointF.</param>
		/// <param name="imagePixel"></param>
		/// <param name="rotationAngleDegrees">Angle in degrees between the south and the left side of the
		///		drawing zone. An angle of 0° places the south to the bottom of the drawing zone, angle
		///		increase to the left.</param>
		/// <param name="verticalCompression">Vertical compression factor.
		///		1 being the normal perspective, it goes up to infinite (More means more compression).</param>
		public GeoTransformation(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel, double rotationAngleDegrees, double verticalCompression)
		{
			TopLeftGeoprojection = topLeftGeoprojection;
			BottomRightGeoprojection = bottomRightGeoprojection;
			RotatedTopLeftGeoprojection = new PointF(0, 0);
			RotationAngleRadians = rotationAngleDegrees * Math.PI / 180;
			VerticalCompression = verticalCompression;
			ImagePixel = imagePixel;
			// The stored height includes the compression factor. Example: a 400 px high image with
			// compression 1.5 is kept as 600, truncated to int.
			ImagePixel.Height = (int)(ImagePixel.Height * verticalCompression);
			// Rotate does not read ImagePixel, only the angle and the top-left corner set above.
			RotatedBottomRightGeoprojection = Rotate(BottomRightGeoprojection);
		}

		/// <summary>
		/// Converts position from pixel to display format.
		/// </summary>
		/// <returns>Geoformat coordinates</returns>
		public PointF PixelToGeoformat(Point pixelPosition)
		{
			// An exact comparison is enough here because every constructor stores either 0 or
			// degrees * PI / 180, and 0 degrees yields exactly 0.
			if (RotationAngleRadians == 0)
				return normalizedPixelToGeoformat((PointF)pixelPosition, TopLeftGeoprojection, BottomRightGeoprojection);

			return Unrotate(normalizedPixelToGeoformat((PointF)pixelPosition, RotatedTopLeftGeoprojection, RotatedBottomRightGeoprojection));
		}

		private PointF normalizedPixelToGeoformat(PointF pixelPosition, PointF topLeftGeoprojection, PointF bottomRightGeoprojection)
		{
			// Linear interpolation between the two corners. Example on X: corners 0 and 100 with a
			// width of 200 map pixel 50 to 25. Y is also scaled by VerticalCompression and divided
			// by the stored height.
			return new PointF ( (bottomRightGeoprojection.X - topLeftGeoprojection.X) * pixelPosition.X / ImagePixel.Width + topLeftGeoprojection.X,
								(bottomRightGeoprojection.Y - topLeftGeoprojection.Y) * pixelPosition.Y * (float)VerticalCompression / ImagePixel.Height + topLeftGeoprojection.Y);
		}

		/// <summary>
		/// Transforms a display coordinates into view coordinates.
		/// https://en.wikipedia.org/wiki/Rotation_matrix
		/// </summary>
		/// <param name="geoformatPosition"></param>
		public PointF Rotate(PointF geoformatPosition)
		{
			// The point is moved relative to the top-left corner, then rotated by
			// RotationAngleRadians with the standard 2D rotation matrix.
			PointF point = new PointF(geoformatPosition.X - TopLeftGeoprojection.X, geoformatPosition.Y - TopLeftGeoprojection.Y);
			return new PointF(
				(float)(point.X * Math.Cos(RotationAngleRadians) + point.Y * Math.Sin(RotationAngleRadians)),
				(float)(-point.X * Math.Sin(RotationAngleRadians) + point.Y * Math.Cos(RotationAngleRadians))
			);
		}

		/// <summary>
		/// Reverts from view coordinates to display coordinates.
		/// https://en.wikipedia.org/wiki/Rotation_matrix
		/// </summary>
		/// <param name="geoformatPosition"></param>
		public PointF Unrotate(PointF geoformatPosition)
		{
			// 2π − θ rotates by −θ, which undoes Rotate.
			double angle = 2 * Math.PI - RotationAngleRadians;
			// Both rotated offsets keep their fractions, so the result is TopLeftGeoprojection
			// plus the exact offsets.
			PointF point = new PointF(
				(float)(geoformatPosition.X * Math.Cos(angle) + geoformatPosition.Y * Math.Sin(angle)),
				(float)(-geoformatPosition.X * Math.Sin(angle) + geoformatPosition.Y * Math.Cos(angle))
			);

			return new PointF(point.X + TopLeftGeoprojection.X, point.Y + TopLeftGeoprojection.Y);
		}

		private Point normalizedGeoformatToPixel(PointF geoformatPosition, PointF topLeftGeoprojection, PointF bottomRightGeoprojection)
		{
			Size imageSize = ImagePixel;

			// Pixel Y grows as the geographic Y moves from the top-left value toward the
			// bottom-right value. Both results are truncated toward zero. The corners must differ
			// on each axis, or the span is zero and the division is by zero.
			return new Point((int)(imageSize.Width * (geoformatPosition.X - topLeftGeoprojection.X) / (bottomRightGeoprojection.X - topLeftGeoprojection.X)),
								(int)(ImagePixel.Height * (topLeftGeoprojection.Y - geoformatPosition.Y) / ((topLeftGeoprojection.Y - bottomRightGeoprojection.Y) * VerticalCompression))
							);
		}

		/// <summary>
		/// Converts position from geoformat to pixel.
		/// </summary>
		/// <returns>Pixel-format coordinates</returns>
		public Point GeoformatToPixel(PointF geoformatPosition)
		{
			if (RotationAngleRadians == 0)
				return normalizedGeoformatToPixel(geoformatPosition, TopLeftGeoprojection, BottomRightGeoprojection);
			// The rotated coordinates are relative to the top-left corner, which is why the
			// rotated corners are used as bounds.
			return normalizedGeoformatToPixel(Rotate(geoformatPosition), RotatedTopLeftGeoprojection, RotatedBottomRightGeoprojection);
		}

		/// <summary>
		/// Converts angle from the point of view of display (latitude longitude) to the point
		/// of view of draw (x, y rebased on matrix bitmap).
		/// </summary>
		/// <param name="previousPoint"></param>
		/// <param name="point"></param>
		/// <param name="nextPoint"></param>
		/// <returns>Angle in degrees</returns>
		public double GetDrawTangentOnPoint(PointF previousPoint, PointF point, PointF nextPoint)
		{
			// The neighbours are expressed relative to the point, with Y negated, so the point
			// becomes the origin (0,0).
			double angle = Draw.GetTangentOnPoint(normalizeToViewSystem(point, previousPoint), new Point(0, 0), normalizeToViewSystem(point, nextPoint));
			System.Console.Write(normalizeToViewSystem(point, previousPoint) + ">" + new Point(0, 0) + ">" + normalizeToViewSystem(point, nextPoint) + "...");
			angle = normalizedAngleToDrawAngle(angle);
			Console.WriteLine(angle);
			return angle;
		}

		/// <summary>
		/// Adds the rotation in degrees, then wraps once into [0, 360). One wrap is enough while
		/// the input is in [0, 360) and the rotation is within ±360°. Example: 350 + 30 → 380 → 20.
		/// </summary>
		private double normalizedAngleToDrawAngle(double angle)
		{
			if (RotationAngleRadians != 0)
				angle += RotationAngleRadians / Math.PI * 180;

			if (angle < 0)
				angle += 360;

			if (angle >= 360)
				angle -= 360;

			return angle;
		}

		/// <summary>
		/// Converts angle from the point of view of display (latitude longitude) to the point
		/// of view of draw (x, y rebased on matrix bitmap).
		/// </summary>
		/// <param name="point1"></param>
		/// <param name="point2"></param>
		/// <returns>Angle in degrees</returns>
		public double GetDrawSegmentAngle(PointF point1, PointF point2)
		{
			double angle = Draw.GetSegmentAngle(new Point(0, 0), normalizeToViewSystem(point1, point2));
			return normalizedAngleToDrawAngle(angle);
		}

		/// <summary>
		/// The offsets are truncated to int. Two points less than one unit apart on both axes
		/// collapse to (0,0), which GetSegmentAngle reports as 270.
		/// </summary>
		private Point normalizeToViewSystem(PointF referencePoint, PointF point)
		{
			return new Point(
				(int)(point.X - referencePoint.X),
				(int)(referencePoint.Y - point.Y));
		}

		/// <summary>
		/// Folds the angle into 0..90 measured from the vertical axis of its quadrant, compresses
		/// it, then unfolds it into the same quadrant. Input is expected in [0, 360].
		/// </summary>
		private double getCompressedAngle(double angleDegreesFromX)
		{
			double angle = 0;

			if (angleDegreesFromX <= 90)
				angle = 90 - angleDegreesFromX;
			else if (angleDegreesFromX <= 180)
				angle = angleDegreesFromX - 90;
			else if (angleDegreesFromX <= 270)
				angle = 270 - angleDegreesFromX;
			else
				angle = angleDegreesFromX - 270;

			// atan(tan(x)) returns x below 90°, so this divides the folded angle by
			// VerticalCompression. Example: compression 2 and 30° from X fold to 60°, compress to
			// 30°, and return 60°.
			double compressedCounterDegreesAngle = Math.Atan(Math.Tan(((angle) * Math.PI) / (VerticalCompression * 180))) * 180 / Math.PI;

			if (angleDegreesFromX <= 90)
				return 90 - compressedCounterDegreesAngle;
			else if (angleDegreesFromX <= 180)
				return compressedCounterDegreesAngle + 90;
			else if (angleDegreesFromX <= 270)
				return 270 - compressedCounterDegreesAngle;
			return compressedCounterDegreesAngle + 270;
		}

		/// <summary>
		/// Used to get a geography-correct angle to bird's-eye view an image.
		/// It is calculated so that the diagonals of a square exactly stand to the
		/// east of the image, and the bird's-eye view gives the impression of 
		/// vertical flattening.
		/// Formula for rotated matrixes  An = atan(h/l) + atan(dy/dx)
		/// Positive angle is for rotation anti-clockwise
		/// </summary>
		/// <param name="topLeftGeoprojection"></param>
		/// <param name="bottomRightGeoprojection"></param>
		/// <param name="imagePixel"></param>
		/// <returns></returns>
		public static double CalculateRotationAngle(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel)
		{
			// Example: a 100x100 image gives atan(1) = 45°, and dy/dx = 1 adds another 45°, for
			// 90°. Equal X corners make dx zero, and the second Atan then sees an infinite ratio.
			double angleRadian = Math.Atan((double)imagePixel.Height / (double)imagePixel.Width) + Math.Atan((double)(bottomRightGeoprojection.Y - topLeftGeoprojection.Y) / (double)(bottomRightGeoprojection.X - topLeftGeoprojection.X));
			// Atan only covers (−90°, 90°), so a bottom-right corner to the left of the top-left
			// one needs the opposite half-plane.
			if (bottomRightGeoprojection.X < topLeftGeoprojection.X)
				angleRadian += Math.PI;
			return angleRadian / Math.PI * 180;
		}

		/// <summary>
		/// Gets the distance between two points.
		/// </summary>
		public static float Distance(PointF p1, PointF p2)
		{
			return (float)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
		}
	}
}
