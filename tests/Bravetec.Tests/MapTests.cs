/*
 * Tests the screen-space drawing helpers and the geographic-to-pixel transformation. Angles are
 * measured in image coordinates, where Y grows downward, so 90 points down. GeoTransformation maps
 * a geographic rectangle, plain or turned, onto an image size; the tests check both directions and
 * the angles seen in the image.
 */
using System.Drawing;
using Bravetec.Commons.Map;
using Xunit;

namespace Bravetec.Tests
{
    public class MapTests
    {
        [Fact]
        public void DrawAnglesAndPointsFollowTheScreenAxes()
        {
            Point origin = new Point(0, 0);
            // Y grows downward, so (0,10) lies at 90 and (0,-10) at 270.
            Assert.Equal(0, Draw.GetSegmentAngle(origin, new Point(10, 0)));
            Assert.Equal(90, Draw.GetSegmentAngle(origin, new Point(0, 10)));
            Assert.Equal(180, Draw.GetSegmentAngle(origin, new Point(-10, 0)));
            Assert.Equal(270, Draw.GetSegmentAngle(origin, new Point(0, -10)));
            Assert.Equal(315, Draw.GetSegmentAngle(origin, new Point(10, -10)), 6);

            Assert.Equal(new Point(10, 0), Draw.PointInDirection(origin, 0, 10));
            Assert.Equal(new Point(0, 10), Draw.PointInDirection(origin, 90, 10));
            Assert.Equal(new Point(-10, 0), Draw.PointInDirection(origin, 180, 10));
            // 10·cos 315 and 10·sin 315 are ±7.07, which give the integer point (7,-7).
            Assert.Equal(new Point(7, -7), Draw.PointInDirection(origin, 315, 10));
            // The segment is 50 long, so 10 along it is 1/5 of (30,40), which is (6,8).
            Assert.Equal(new Point(6, 8), Draw.PointOnSegmentFromStart(origin, new Point(30, 40), 10));

            Assert.Equal(0, Draw.GetTangentOnPoint(new Point(-10, 0), origin, new Point(10, 0)));
            // The incoming direction is 90 and the outgoing 0, and the tangent at the middle point
            // is 45.
            Assert.Equal(45, Draw.GetTangentOnPoint(new Point(0, -10), origin, new Point(10, 0)));
        }

        [Fact]
        public void GeoTransformationMapsGeoformatToPixelsAndBack()
        {
            // Geo (0,100) to (100,0) on 200×200 pixels is 2 px per unit, with geo Y flipped.
            // (50,75) maps to x = 50·2 = 100 and y = (100-75)·2 = 50.
            GeoTransformation plain = new GeoTransformation(new PointF(0, 100), new PointF(100, 0), new Size(200, 200));
            Assert.Equal(new Point(100, 50), plain.GeoformatToPixel(new PointF(50, 75)));
            Assert.Equal(new PointF(50, 75), plain.PixelToGeoformat(new Point(100, 50)));

            // Turned by 30°: the corners land on the image's corners, and points come back.
            PointF topLeft = new PointF(1000, 2000);
            // The bottom-right corner is the top-left corner plus 400 units along the turned x
            // axis (cos 30, sin 30) and 200 units along the turned down axis (sin 30, -cos 30), so
            // one pixel is one unit.
            GeoTransformation turned = new GeoTransformation(topLeft, new PointF(1000 + 400 * 0.8660254f + 200 * 0.5f, 2000 + 400 * 0.5f - 200 * 0.8660254f), new Size(400, 200), 30);
            Assert.Equal(new Point(0, 0), turned.GeoformatToPixel(topLeft));
            // Half of each offset is the image's centre, pixel (200,100), within rounding.
            Point middle = turned.GeoformatToPixel(new PointF(1000 + 200 * 0.8660254f + 100 * 0.5f, 2000 + 200 * 0.5f - 100 * 0.8660254f));
            Assert.InRange(middle.X, 199, 200);
            Assert.InRange(middle.Y, 99, 100);
            PointF back = turned.PixelToGeoformat(new Point(200, 100));
            // 1000 + 200·0.866 + 100·0.5 = 1223.205, and 2000 + 200·0.5 - 100·0.866 = 2013.397.
            Assert.Equal(1223.205, back.X, 1);
            Assert.Equal(2013.397, back.Y, 1);

            // Draw angles are seen in the image: a horizontal line turns with the view.
            Assert.Equal(30, turned.GetDrawTangentOnPoint(new PointF(-10, 0), new PointF(0, 0), new PointF(10, 0)), 6);
            // Going up-right in geo, with Y up, is going up-right in the image, which is 315 on
            // screen.
            Assert.Equal(315, plain.GetDrawSegmentAngle(new PointF(0, 0), new PointF(10, 10)), 6);
            // Equal extents on a square image give no rotation.
            Assert.Equal(0, GeoTransformation.CalculateRotationAngle(new PointF(0, 100), new PointF(100, 0), new Size(100, 100)), 6);
            // The 3-4-5 triangle gives 5.
            Assert.Equal(5, GeoTransformation.Distance(new PointF(0, 0), new PointF(3, 4)));
        }
    }
}
