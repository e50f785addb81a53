using System;
using System.Drawing;

namespace Bravetec.TilesProcessor.View
{
    /// <summary>
    /// Map scale, converts geo-format coordinates to image pixels
    /// </summary>
    public class Scale
    {
        /// <summary>
        /// Top-Left Geoformat Position of the image. Position component are encoded in geo projection (EPSG3857)
        /// Matches the top-left image pixel
        /// </summary>
        public readonly PointF TopLeftGeoprojection;
        /// <summary>
        /// Bottom-Right Geoformat Position of the image. Position component are encoded in geo projection (EPSG3857)
        /// Matches the bottom-right image pixel
        /// </summary>
        public readonly PointF BottomRightGeoprojection;
        /// <summary>
        /// Rotated Top-Left Geoformat Position of the image, origin of the rotated frame
        /// Matches the top-left image pixel
        /// </summary>
        public readonly PointF RotatedTopLeftGeoprojection;
        /// <summary>
        /// Rotated Bottom-Right Geoformat Position of the image, expressed in the rotated frame
        /// Matches the bottom-right image pixel
        /// </summary>
        public readonly PointF RotatedBottomRightGeoprojection;
        /// <summary>
        /// Size of the image in pixels
        /// </summary>
        public readonly Size ImagePixel;
        /// <summary>
        /// Geo-format coordinates to image pixel rotation, in radians
        /// </summary>
        public readonly double RotationAngle;

        /// <summary>
        /// Leaves the rotated corners at their defaults; GeoformatToPixel only reads them when
        /// RotationAngle is non-zero, which this constructor never sets.
        /// </summary>
        public Scale(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel)
        {
            TopLeftGeoprojection = topLeftGeoprojection;
            BottomRightGeoprojection = bottomRightGeoprojection;
            ImagePixel = imagePixel;
            RotationAngle = 0.0;
        }

        /// <summary>
        /// RotatedTopLeftGeoprojection must be set before Rotate runs, since Rotate measures
        /// offsets from TopLeftGeoprojection and the rotated frame's origin is that corner, so it
        /// maps to (0,0).
        /// </summary>
        public Scale(PointF topLeftGeoprojection, PointF bottomRightGeoprojection, Size imagePixel, double rotationAngle)
        {
            TopLeftGeoprojection = topLeftGeoprojection;
            BottomRightGeoprojection = bottomRightGeoprojection;
            RotatedTopLeftGeoprojection = new PointF(0.0f, 0.0f);
            RotationAngle = rotationAngle;
            ImagePixel = imagePixel;
            RotatedBottomRightGeoprojection = Rotate(BottomRightGeoprojection);
        }

        /// <summary>
        /// Linear interpolation between the corners, e.g. X from 100 to 300 over 200 pixels gives
        /// pixel 50 -&gt; 150. The Y axis is not flipped here, unlike in
        /// normalizedGeoformatToPixel.
        /// </summary>
        public PointF PixelToGeoformat(Point pixelPosition)
        {
            // Any non-zero angle falls through to (0,0).
            if (RotationAngle == 0.0)
            {
                return new PointF((BottomRightGeoprojection.X - TopLeftGeoprojection.X)*pixelPosition.X/ImagePixel.Width + TopLeftGeoprojection.X,
                    (BottomRightGeoprojection.Y - TopLeftGeoprojection.Y)*pixelPosition.Y/ImagePixel.Height + TopLeftGeoprojection.Y);
            }

            // Rotated images are not supported yet
            return new PointF(0.0f, 0.0f);
        }

        /// <summary>
        /// Rotates the offset from the top-left corner by -RotationAngle, keeping its fractions.
        /// </summary>
        public PointF Rotate(PointF geoformatPosition)
        {
            PointF sizeVector = new PointF(geoformatPosition.X - TopLeftGeoprojection.X, geoformatPosition.Y - TopLeftGeoprojection.Y);
            return new PointF((float)(sizeVector.X*Math.Cos(RotationAngle) + sizeVector.Y*Math.Sin(RotationAngle)),
                (float)(-sizeVector.X*Math.Sin(RotationAngle) + sizeVector.Y*Math.Cos(RotationAngle)));
        }

        /// <summary>
        /// Geo Y grows upwards and pixel Y grows downwards, so Y is measured from the top edge
        /// downwards. Example: top Y 1000, bottom Y 0, height 500 gives geo Y 800 -&gt; pixel 100.
        /// Equal corner X or Y values divide by zero, and points outside the corners give pixels
        /// outside the image.
        /// </summary>
        private Point normalizedGeoformatToPixel(PointF geoformatPosition, PointF topLeftGeoprojection, PointF bottomRightGeoprojection)
        {            
            return new Point((int)(ImagePixel.Width * (geoformatPosition.X - topLeftGeoprojection.X) / (bottomRightGeoprojection.X - topLeftGeoprojection.X)),
                        (int)(ImagePixel.Height * (topLeftGeoprojection.Y - geoformatPosition.Y) / (topLeftGeoprojection.Y - bottomRightGeoprojection.Y)));
        }

        public Point GeoformatToPixel(PointF geoformatPosition)
        {
            if (RotationAngle == 0.0)
            {
                return normalizedGeoformatToPixel(geoformatPosition, TopLeftGeoprojection, BottomRightGeoprojection);
            }
            else
            {
                // Both the point and the bottom-right corner are in the rotated frame, so the same
                // linear mapping applies.
                return normalizedGeoformatToPixel(Rotate(geoformatPosition), RotatedTopLeftGeoprojection, RotatedBottomRightGeoprojection);
            }
        }
    }
}
