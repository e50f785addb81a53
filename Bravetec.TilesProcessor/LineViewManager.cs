/*
 * Maps a geographic rectangle, given by its top-left and bottom-right points, onto a rotated pixel
 * line view and a square preview, and draws routes, points and bullets on them with GDI+.
 * SetLineViewCorners fixes the corners and builds the preview scale, which PreparePreviewPicture
 * needs. CalculateRotationAngle derives the rotation from the pixel size and builds lineViewScale;
 * SetRotationAngle can later replace that angle. PrepareLineViewPicture binds the line-view
 * Graphics that DrawLine, DrawPoint and the bullet methods require. The static route helpers cut a
 * polyline into sections between stops and place rotated bullet images at even spacing along pixel
 * polylines.
 */
using Bravetec.Commons.Map;
using Bravetec.TilesProcessor.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Bravetec.TilesProcessor
{
    class LineViewManager
    {
        private const int CIRCULAR_POINT_RADIUS = 2;
        private const int RECTANGLE_POINT_SIDE = 3;


        /// <summary>
        /// Corners are in geoformat, where Y grows upward: the preview top-left is placed above the
        /// center by adding to Y.
        /// </summary>
        private PointF lineViewTopLeftGeoformat;
        private PointF lineViewBottomRightGeoformat;
        /// <summary>
        /// Top-right and bottom-left are set by CalculateRotationAngle or SetRotationAngle and stay
        /// (0,0) until then.
        /// </summary>
        private PointF lineViewTopRightGeoformat;
        private PointF lineViewBottomLeftGeoformat;
        private PointF lineViewCenterGeoformat;
        private Size lineViewSizePixel;
        /// <summary>
        /// In radians: the sum of rectangleDiagAngle and diagRotationAngle, plus π when the
        /// diagonal runs leftward.
        /// </summary>
        private double lineViewRotationAngle;
        private Scale lineViewScale;
        private Graphics lineViewGraphics;

        private float lineViewResolution;

        /// <summary>
        /// Angle between the pixel rectangle's diagonal and its width, atan(height/width), in
        /// radians.
        /// </summary>
        private double rectangleDiagAngle;
        /// <summary>
        /// Angle of the geoformat diagonal from top-left to bottom-right, in radians within (-π/2,
        /// π/2).
        /// </summary>
        private double diagRotationAngle;

        private Size previewPixelSize;
        /// <summary>
        /// Geoformat units per preview pixel. It also converts the 10-pixel preview margin into
        /// geoformat units.
        /// </summary>
        private int previewUnitPerPixel;
        private PointF previewTopLeftGeoformat;
        private PointF previewBottomRightGeoformat;

        private Scale previewScale;
        private Graphics previewGraphics;

        public Scale Scale { get { return this.lineViewScale; } }

        public LineViewManager(int previewUnitPerPixel)
        {
            this.previewUnitPerPixel = previewUnitPerPixel;
        }

        /*
         * Compute distance between two points p1 and p2.
         */
        static private float distance(PointF p1, PointF p2)
        {
            return (float)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /*
         * Compute distance² between two points p1 and p2.
         */
        static private float distanceSquare(PointF p1, PointF p2)
        {
            return (float)(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /*
         * Computes the distance between the point and the line segment. 
         * Returns minimum distance between point and any point on the line.
         */
        public static float DistanceToSegment(PointF segmentStart, PointF segmentEnd, PointF point)
        {
            float segmentLengthSquare = distanceSquare(segmentStart, segmentEnd);
            // A zero-length segment has no direction, so this returns the distance to its single
            // point and avoids dividing by zero below.
            if (segmentLengthSquare == 0)
            {
                return distance(point, segmentStart);
            }
            // Consider the line extending the segment, parameterized as segmentStart + t (segmentEnd - segmentStart).
            // We find projection of point onto the line. 
            // It falls where t = [(point-segmentStart) . (segmentEnd-segmentStart)] / |segmentEnd-segmentStart|^2
            float segmentProjection = ((point.X - segmentStart.X) * (segmentEnd.X - segmentStart.X) +
                (point.Y - segmentStart.Y) * (segmentEnd.Y - segmentStart.Y)) / segmentLengthSquare;
            // We clamp t from [0,1] to handle points outside the segment.
            segmentProjection = Math.Max(0, Math.Min(1, segmentProjection));
            
            PointF projectedPoint = new PointF(
                segmentStart.X + segmentProjection * (segmentEnd.X - segmentStart.X),
                segmentStart.Y + segmentProjection * (segmentEnd.Y - segmentStart.Y));

            // Example: segment (0,0)-(10,0) and point (15,3) give t=1.5, clamped to 1. The
            // projection is then (10,0) and the distance is √34 ≈ 5.83.
            return distance(point, projectedPoint);
        }

        #region PreviewAndLineView

        /*
         * Set line view wanted top-left corner and bottom-right corner.
         */
        public void SetLineViewCorners(PointF topLeftGeoformat, PointF bottomRightGeoformat)
        {
            this.lineViewTopLeftGeoformat = topLeftGeoformat;
            this.lineViewBottomRightGeoformat = bottomRightGeoformat;

            // Both expressions reduce to the plain average of the two corners, so the center is
            // correct whatever order the corners come in.
            this.lineViewCenterGeoformat = new PointF((this.lineViewBottomRightGeoformat.X - this.lineViewTopLeftGeoformat.X) / 2 + this.lineViewTopLeftGeoformat.X, (this.lineViewTopLeftGeoformat.Y - this.lineViewBottomRightGeoformat.Y) / 2 + this.lineViewBottomRightGeoformat.Y);

            // Half the diagonal: a circle of this radius around the center contains the line view
            // at any rotation, and the preview is sized from it.
            float distanceToCenter = distance(this.lineViewBottomRightGeoformat, this.lineViewCenterGeoformat);

            // lineViewWidth is a margin in preview pixels, and lineViewHeight is the same margin
            // expressed in geoformat units.
            int lineViewWidth = 10;
            int lineViewHeight = lineViewWidth * this.previewUnitPerPixel;
            // Square preview. Example: a half diagonal of 1000 with 10 units per pixel gives
            // 220×220 pixels, as the bounds below span 2200 units each way.
            this.previewPixelSize = new Size((int)(2 * distanceToCenter / this.previewUnitPerPixel) + (2 * lineViewWidth), (int)(2 * distanceToCenter / this.previewUnitPerPixel) + (2 * lineViewWidth));
            this.previewTopLeftGeoformat = new PointF(this.lineViewCenterGeoformat.X - distanceToCenter - lineViewHeight, this.lineViewCenterGeoformat.Y + distanceToCenter + lineViewHeight);
            this.previewBottomRightGeoformat = new PointF(this.lineViewCenterGeoformat.X + distanceToCenter + lineViewHeight, this.lineViewCenterGeoformat.Y - distanceToCenter - lineViewHeight);

            // Built without an angle, so the preview is axis-aligned. PreparePreviewPicture and
            // every DrawPreview method rely on this scale.
            this.previewScale = new Scale(this.previewTopLeftGeoformat, this.previewBottomRightGeoformat, this.previewPixelSize);
        }

        /*
         * Convert a preview geoformat position to a rotated coordinates in the preview.
         */
        private PointF toPreviewRotatedGeocoordinates(PointF positionGeoformat)
        {
            // Needs lineViewScale, so CalculateRotationAngle or SetRotationAngle must have run.
            // The rotated value is shifted by the line-view top-left so previewScale can map it
            // alongside unrotated points.
            PointF normalized = this.lineViewScale.Rotate(positionGeoformat);
            return new PointF(normalized.X + this.lineViewTopLeftGeoformat.X, normalized.Y + this.lineViewTopLeftGeoformat.Y);
        }

        /*
         * Convert a list of preview geoformat positions to a list of rotated coordinates in the preview.
         */
        private List<PointF> toPreviewRotatedGeocoordinates(List<PointF> positionsGeoformat)
        {
            List<PointF> rotatedPositions = new List<PointF>();
            for (int i = 0; i < positionsGeoformat.Count; i++)
            {
                rotatedPositions.Add(toPreviewRotatedGeocoordinates(positionsGeoformat[i]));
            }
            return rotatedPositions;
        }

        /*
         * Geoformat to pixel, in line view screen.
         */
        public Point GeoformatToPixel(PointF positionGeoformat)
        {
            // lineViewScale is null until a rotation method has run, and calling this before then
            // throws NullReferenceException.
            return this.lineViewScale.GeoformatToPixel(positionGeoformat);
        }

        /*
         * Geoformat to pixel, in line view screen.
         */
        public List<Point> GeoformatToPixel(List<PointF> positionsGeoformat)
        {
            List<Point> pixelPositions = new List<Point>();
            for (int i = 0; i < positionsGeoformat.Count; i++)
            {
                pixelPositions.Add(this.lineViewScale.GeoformatToPixel(positionsGeoformat[i]));
            }
            return pixelPositions;
        }

        /*
         * Draw a circular point.
         */
        private void drawCircularPoint(Point center)
        {
            // Always drawn in red. With a radius of 2 this fills a 5×5 pixel box centered on the
            // point.
            this.previewGraphics.FillEllipse(Brushes.Red, new Rectangle(center.X - CIRCULAR_POINT_RADIUS, center.Y - CIRCULAR_POINT_RADIUS, 2 * CIRCULAR_POINT_RADIUS + 1, 2 * CIRCULAR_POINT_RADIUS + 1));
        }

        public void DrawPreviewRotatedPoint(PointF positionGeoformat, Brush brush, int radius, bool circle)
        {
            // Rotates the point the same way the rotated preview lines do, then draws it with
            // previewScale onto the preview image.
            this.drawPoint(this.toPreviewRotatedGeocoordinates(positionGeoformat), this.previewScale, this.previewGraphics, brush, radius, circle);
        }
        public void DrawPreviewPoint(PointF positionGeoformat, Brush brush, int radius, bool circle)
        {
            this.drawPoint(positionGeoformat, this.previewScale, this.previewGraphics, brush, radius, circle);
        }

        public void DrawPoint(PointF positionGeoformat, Brush brush, int radius, bool circle)
        {
            this.drawPoint(positionGeoformat, this.lineViewScale, this.lineViewGraphics, brush, radius, circle);
        }

        private void drawPoint(PointF positionGeoformat, Scale scale, Graphics graphics, Brush brush, int radius, bool circle)
        {
            Point positionPixel = scale.GeoformatToPixel(positionGeoformat);
            // A side of 2·radius+1 keeps the point pixel exactly in the middle: radius 3 at
            // (10,10) fills x and y from 7 to 13.
            Rectangle rect = new Rectangle(positionPixel.X - radius, positionPixel.Y - radius, (radius * 2) + 1, (radius * 2) + 1);
            if (circle)
            {
                graphics.FillEllipse(brush, rect);
            }
            else
            {
                graphics.FillRectangle(brush, rect);
            }
        }

        /*
         * Draw a line (on preview screen).
         */
        public void DrawPreviewLine(List<PointF> positionsGeoformat)
        {
            this.DrawPreviewLine(positionsGeoformat, Pens.CadetBlue);
        }

        /*
         * Draw a line (on preview screen).
         * Points are converted to rotated positions.
         */
        public void DrawPreviewRotatedLine(List<PointF> positionsGeoformat)
        {
            this.DrawPreviewRotatedLine(positionsGeoformat, Pens.CadetBlue);
        }

        /*
         * Draw a line.
         */
        public void DrawLine(List<PointF> positionsGeoformat)
        {
            this.DrawLine(positionsGeoformat, Pens.CadetBlue);
        }

        /*
         * Draw a line (on preview screen).
         */
        public void DrawPreviewLine(List<PointF> positionsGeoformat, Pen pen)
        {
            this.drawLine(positionsGeoformat, pen, this.previewScale, this.previewGraphics);
        }

        /*
         * Draw a line (on preview screen).
         * Points are converted to rotated positions.
         */
        public void DrawPreviewRotatedLine(List<PointF> positionsGeoformat, Pen pen)
        {
            // Rotates each point first, then draws the result as an ordinary preview line.
            this.DrawPreviewLine(toPreviewRotatedGeocoordinates(positionsGeoformat), pen);
        }

        /*
         * Draw a line.
         */
        public void DrawLine(List<PointF> positionsGeoformat, Pen pen)
        {
            this.drawLine(positionsGeoformat, pen, this.lineViewScale, this.lineViewGraphics);
        }

        private void drawLine(List<PointF> positionsGeoformat, Pen pen, Scale scale, Graphics graphics)
        {
            Point[] pixelPositionsArray = new Point[positionsGeoformat.Count];
            for (int i = 0; i < positionsGeoformat.Count; i++)
            {
                pixelPositionsArray[i] = scale.GeoformatToPixel(positionsGeoformat[i]);
            }
            // Joins the points in list order into one open polyline.
            graphics.DrawLines(pen, pixelPositionsArray);
        }

        private static double radianToDegree(double angle)
        {
            return (angle * 180.0 / Math.PI);
        }

        /*
         * Creates a bitmat for pictureBox and gets this picture's associated graphics.
         */
        public void PreparePreviewPicture(PictureBox pictureBox)
        {
            // Replaces the picture box image with a blank bitmap of the preview size.
            // SetLineViewCorners must have run first; otherwise the size is 0×0 and the Bitmap
            // constructor throws.
            pictureBox.Image = new Bitmap(this.previewPixelSize.Width, this.previewPixelSize.Height);
            this.previewGraphics = System.Drawing.Graphics.FromImage(pictureBox.Image);

            // Marks the two corners and the center in red. The labels below are drawn with their
            // top-left at the corner pixel.
            drawCircularPoint(this.previewScale.GeoformatToPixel(this.lineViewTopLeftGeoformat));
            drawCircularPoint(this.previewScale.GeoformatToPixel(this.lineViewBottomRightGeoformat));
            drawCircularPoint(this.previewScale.GeoformatToPixel(this.lineViewCenterGeoformat));

            this.previewGraphics.DrawString("TL", new Font("Arial", 12), Brushes.Red, this.previewScale.GeoformatToPixel(this.lineViewTopLeftGeoformat));
            this.previewGraphics.DrawString("BR", new Font("Arial", 12), Brushes.Red, this.previewScale.GeoformatToPixel(this.lineViewBottomRightGeoformat));
        }

        /*
         * Creates a line view graphics for pictureBox.
         */
        public void PrepareLineViewPicture(PictureBox pictureBox)
        {
            // Draws into whatever image the picture box already holds, so that image must be set
            // beforehand. The Graphics stays in use for all later line-view drawing.
            this.lineViewGraphics = System.Drawing.Graphics.FromImage(pictureBox.Image);
            this.lineViewResolution = pictureBox.Image.VerticalResolution;
        }

        /*
         * Compute rectangle view edges 
         */
        public void SetRotationAngle(double rotationAngleDegrees, int lineViewWidthPixel,  int lineViewHeightPixel)
        {
            // Reuses rectangleDiagAngle and lineViewSizePixel stored by CalculateRotationAngle, so
            // that method has to run first. diagRotationAngle is left unchanged.
            this.lineViewRotationAngle = (rotationAngleDegrees / 180.0) * Math.PI;

            // Top-right lies one rectangle width from top-left in the rotation direction; that
            // width in geoformat units is the diagonal length times cos(rectangleDiagAngle).
            // Bottom-left is the same vector subtracted from bottom-right.
            this.lineViewTopRightGeoformat = new PointF(this.lineViewTopLeftGeoformat.X + (float)((Math.Cos(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)), this.lineViewTopLeftGeoformat.Y + (float)((Math.Sin(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)));
            this.lineViewBottomLeftGeoformat = new PointF(this.lineViewBottomRightGeoformat.X - (float)((Math.Cos(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)), this.lineViewBottomRightGeoformat.Y - (float)((Math.Sin(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)));

            this.lineViewScale = new Scale(this.lineViewTopLeftGeoformat, this.lineViewBottomRightGeoformat, this.lineViewSizePixel, this.lineViewRotationAngle);
        }

        public void CalculateRotationAngle(int lineViewWidthPixel,  int lineViewHeightPixel)
        {
            this.lineViewSizePixel = new Size(lineViewWidthPixel, lineViewHeightPixel);
            // Example: a 400×300 pixel view gives atan(0.75) ≈ 36.87°. With corners (0,0) and
            // (400,-300) the diagonal angle is -36.87°, so the rotation is 0, top-right becomes
            // (400,0) and bottom-left becomes (0,-300).
            this.rectangleDiagAngle = Math.Atan((double)this.lineViewSizePixel.Height / this.lineViewSizePixel.Width);
            this.diagRotationAngle = Math.Atan((double)(this.lineViewBottomRightGeoformat.Y - this.lineViewTopLeftGeoformat.Y) / (this.lineViewBottomRightGeoformat.X - this.lineViewTopLeftGeoformat.X));
            this.lineViewRotationAngle = this.rectangleDiagAngle + this.diagRotationAngle;
            // Math.Atan only returns angles between -90° and 90°, so a diagonal pointing leftward
            // needs another half turn.
            if (this.lineViewBottomRightGeoformat.X < this.lineViewTopLeftGeoformat.X)
            {
                this.lineViewRotationAngle += Math.PI;
            }

            // Writes the angles and the diagonal length to the console for inspection; this output
            // does not affect the result.
            Console.WriteLine("Rectangle diagonal angle: " + radianToDegree(this.rectangleDiagAngle) + "°");
            Console.WriteLine("Diagonal rotation angle: " + radianToDegree(this.diagRotationAngle) + "°");
            Console.WriteLine("Rotation angle: " + radianToDegree(this.lineViewRotationAngle) + "°");
            Console.WriteLine("Diagonale distance: " + distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat));

            this.lineViewTopRightGeoformat = new PointF(this.lineViewTopLeftGeoformat.X + (float)((Math.Cos(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)), this.lineViewTopLeftGeoformat.Y + (float)((Math.Sin(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)));
            this.lineViewBottomLeftGeoformat = new PointF(this.lineViewBottomRightGeoformat.X - (float)((Math.Cos(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)), this.lineViewBottomRightGeoformat.Y - (float)((Math.Sin(this.lineViewRotationAngle)) * (Math.Cos(this.rectangleDiagAngle)) * distance(this.lineViewBottomRightGeoformat, this.lineViewTopLeftGeoformat)));

            this.lineViewScale = new Scale(this.lineViewTopLeftGeoformat, this.lineViewBottomRightGeoformat, this.lineViewSizePixel, this.lineViewRotationAngle);
        }

        /*
         * Draw an angle for debug.
         */
        private void drawAngle(PointF centerPointGeoformat, int pixelDistance, double startAngleRad, double arcAngleRad, Pen pen)
        {
            // The arc's bounding square has side 2·pixelDistance and is centered on the given
            // point.
            Point centerPixel = previewScale.GeoformatToPixel(centerPointGeoformat);
            centerPixel.X -= pixelDistance;
            centerPixel.Y -= pixelDistance;
            // DrawArc measures degrees clockwise because pixel Y grows downward, so the angles are
            // negated to draw counterclockwise. For example, start 0 and arc 30° give a sweep from
            // -30° to 0°.
            previewGraphics.DrawArc(pen, new Rectangle(centerPixel, new Size(2 * pixelDistance, 2 * pixelDistance)), (float)(radianToDegree(-startAngleRad - arcAngleRad)), (float)(radianToDegree(arcAngleRad)));
        }

        /*
         * Draw the rectangle view contour on the preview.
         */
        public void DrawPreviewLineViewRectangle()
        {
            // Draws a red outline through the four corners, so both the corner and rotation
            // methods must have run. The green diagonal and the horizontal green ray from top-left
            // are reference lines for the arcs below.
            previewGraphics.DrawPolygon(Pens.Red, new Point[] { previewScale.GeoformatToPixel(lineViewTopLeftGeoformat), previewScale.GeoformatToPixel(lineViewTopRightGeoformat), previewScale.GeoformatToPixel(lineViewBottomRightGeoformat), previewScale.GeoformatToPixel(lineViewBottomLeftGeoformat) });
            previewGraphics.DrawLine(Pens.Green, previewScale.GeoformatToPixel(lineViewTopLeftGeoformat), previewScale.GeoformatToPixel(lineViewBottomRightGeoformat));
            Point topLeftPixelPreview = previewScale.GeoformatToPixel(lineViewTopLeftGeoformat);
            topLeftPixelPreview.X += previewPixelSize.Width;
            previewGraphics.DrawLine(Pens.Green, previewScale.GeoformatToPixel(lineViewTopLeftGeoformat), topLeftPixelPreview);

            // Nested arcs around top-left: green shows the full rotation and blue the diagonal
            // angle. Purple starts where blue ends and spans the rectangle's diagonal angle, so
            // blue plus purple equals green when no half turn was added.
            drawAngle(lineViewTopLeftGeoformat, 150, 0, lineViewRotationAngle, Pens.Green);
            drawAngle(lineViewTopLeftGeoformat, 120, 0, diagRotationAngle, Pens.Blue);
            drawAngle(lineViewTopLeftGeoformat, 100, diagRotationAngle, rectangleDiagAngle, Pens.Purple);

            // Purple outline of the same corners after the preview rotation, for comparison with
            // the red one.
            previewGraphics.DrawPolygon(Pens.Purple, new Point[] { previewScale.GeoformatToPixel(toPreviewRotatedGeocoordinates(this.lineViewTopLeftGeoformat)), previewScale.GeoformatToPixel(toPreviewRotatedGeocoordinates(lineViewTopRightGeoformat)), previewScale.GeoformatToPixel(toPreviewRotatedGeocoordinates(lineViewBottomRightGeoformat)), previewScale.GeoformatToPixel(toPreviewRotatedGeocoordinates(lineViewBottomLeftGeoformat))});
        }

        #endregion PreviewAndLineView

        #region Route
        /*
         * Cut the given line in sections between its given stops.
         * Both line and stops are expressed in geoformat.
         * Returns a List for line section for each route stop (no section for the begining before first stop).
         * Try to find stops in the line, after the previous stop found position.
         */
        public static List<List<PointF>> CutLineInStopSections(List<PointF> lineGeoformat, List<PointF> stopsGeoformat)
        {
            // Both lists must be non-empty. The first stop must lie within 4 geoformat units of
            // the first line point, or the method returns null.
            float departurePointDistanceToLine = distance(lineGeoformat[0], stopsGeoformat[0]);
            if (departurePointDistanceToLine > 4)
            {
                Console.WriteLine("ERROR: distance from departure to start of line too important : [" + departurePointDistanceToLine + "]");
                return null;
            }

            // Holds one section per stop after the first, so n stops give n-1 sections and a
            // single stop gives an empty list.
            List<List<PointF>> sectionLines = new List<List<PointF>>();
            // Index of the line segment matched to the previous stop. Searches for later stops
            // start here, so stops must come in line order and a later stop cannot match an
            // earlier segment.
            int prevStopClosestIndex = 0;

            for (int stopIndex = 1; stopIndex < stopsGeoformat.Count; stopIndex++)
            {
                List<PointF> currentSection = new List<PointF>();

                //add previous stop
                currentSection.Add(stopsGeoformat[stopIndex - 1]);

                float currentStopDistanceToLine = -1;
                int currentStopClosestIndex = -1;
                for (int position = prevStopClosestIndex; position < (lineGeoformat.Count - 1); position++)
                {
                    float distanceToLineSegment = LineViewManager.DistanceToSegment(lineGeoformat[position], lineGeoformat[position+1], stopsGeoformat[stopIndex]);
                    // The strict comparison keeps the earliest segment among equal distances.
                    if (currentStopDistanceToLine < 0 || distanceToLineSegment < currentStopDistanceToLine)
                    {
                        currentStopDistanceToLine = distanceToLineSegment;
                        currentStopClosestIndex = position;
                    }
                    // A stop lying exactly on a segment ends the search there, even if a later
                    // segment also passes through it.
                    if(distanceToLineSegment == 0)
                    {
                        //found minimum distance
                        break;
                    }
                }

                //add points of the line between prevStop and currentStop
                for (int position = (prevStopClosestIndex + 1); position < (currentStopClosestIndex + 1); position++)
                {
                    // Example: with the previous stop on segment 0 and the current stop closest to
                    // segment 2, line points 1 and 2 are added, giving the section [previous stop,
                    // L1, L2, current stop].
                    currentSection.Add(lineGeoformat[position]);
                }

                //add current stop
                currentSection.Add(stopsGeoformat[stopIndex]);

                sectionLines.Add(currentSection);
                // The next search starts at the segment just matched, which lets two consecutive
                // stops fall on the same segment.
                prevStopClosestIndex = currentStopClosestIndex;
            }

            return sectionLines;
        }

        /*
        * Rotate an Image by the given angle (degrees) around its center.
        * Applies the given resolution when positive.
        */
        public static Image RotateImage(Image img, float rotationAngle, float resolution)
        {
            // The canvas keeps the source size, so parts of the source rotated outside it are cut
            // off. The caller is responsible for disposing the returned bitmap.
            Bitmap bmp = new Bitmap(img.Width, img.Height);
            // A non-positive resolution keeps the Bitmap default; drawBulletInSegment passes -1.
            if(resolution > 0)
            {
                bmp.SetResolution(resolution, resolution);
            }
            Graphics gfx = Graphics.FromImage(bmp);
            // Translate, rotate, then translate back so the rotation pivots on the image center.
            // RotateTransform turns clockwise on screen for positive degrees.
            gfx.TranslateTransform((float)bmp.Width / 2, (float)bmp.Height / 2);
            gfx.RotateTransform(rotationAngle);
            gfx.TranslateTransform(-(float)bmp.Width / 2, -(float)bmp.Height / 2);
            gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            gfx.DrawImage(img, new Point(0, 0));
            gfx.Dispose();

            return bmp;
        }


        /*
         * Determinate angle in pixels for a segment [from, to].
         */
        public static double GetSegmentPixelAngle(Point from, Point to)
        {
            if(to.X == from.X)
            {
                // Pixel Y grows downwards: a segment going down points at 270, one going up at 90.
                return (to.Y > from.Y ? 270 : 90);
            }
            // Returns the counterclockwise on-screen angle in [0, 360); the atan of the pixel
            // slope is negated because Y grows downward. Example: (0,0) to (10,-10) gives atan(-1)
            // = -45°, then (360+45) % 360 = 45°, while (0,0) to (-10,-10) gives 180 - 45 = 135°.
            double fromToAngle = radianToDegree(Math.Atan((double)(to.Y - from.Y) / (double)(to.X - from.X)));
            // Equal X was handled above, so this branch only sees leftward segments.
            if (to.X <= from.X)
            {
                return (180.0 - fromToAngle);
            }
            else
            {
                return ((360.0 - fromToAngle) % 360);
            }
        }

        /*
         * Compute distance between two points p1 and p2.
         */
        static public float Distance(Point p1, Point p2)
        {
            return (float)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /*
         * Compute segment point from [from] located at [distance] from [from].
         */
        static public Point PointOnSegmentFromStart(Point from, Point to, float distance)
        {
            // Direction signs multiply absolute deltas, so vertical and horizontal segments still
            // work. The result is truncated to whole pixels and not clamped: from (0,0) to (3,4)
            // with distance 10 gives (6,8), past the end.
            float xDir = (to.X > from.X ? 1 : -1);
            float yDir = (to.Y > from.Y ? 1 : -1);
            return new Point((int)(from.X + xDir * distance * Math.Abs(to.X - from.X) / LineViewManager.Distance(from, to)), (int)(from.Y + yDir * distance * Math.Abs(to.Y - from.Y) / LineViewManager.Distance(from, to)));
        }

        public void DrawBulletsInLine(Image bullet, int space, bool bulletAtStart, List<Point> line)
        {
            // Passes the line-view Graphics, so PrepareLineViewPicture must have run first. The
            // static overload takes bulletAtStart after the line rather than before it.
            LineViewManager.DrawBulletsInLine(bullet, space, line, bulletAtStart, this.lineViewGraphics);
        }

        /*
         * Draw tangents on lineview from a line of points in pixel coordinates.
         * (For debug)
         */
        public List<double> DrawTangents(List<Point> line)
        {
            // Fewer than two points return null and draw nothing.
            if(line.Count <= 1)
            {
                return null;
            }

            List<double> tangents = new List<double>();
            // Produces one angle per point. Each end uses the angle of its own segment plus 90°,
            // and interior points take their angle from Draw.GetTangentOnPoint with both
            // neighbours.
            tangents.Add((GetSegmentPixelAngle(line[0], line[1]) + 90)%360);

            for (int i = 1; i < line.Count-1; i++)
            {
                tangents.Add(Draw.GetTangentOnPoint(line[i-1], line[i], line[i+1]));
            }
            tangents.Add((Draw.GetSegmentAngle(line[line.Count - 2], line[line.Count - 1]) + 90) % 360);

            for (int i = 0; i < tangents.Count; i++)
            {
                // Draws a BlueViolet stroke at each point toward tangents[i] - 90, with 20 passed
                // to Draw.PointInDirection.
                this.lineViewGraphics.DrawLine(Pens.BlueViolet, line[i], Draw.PointInDirection(line[i], tangents[i] - 90.0, 20));
            }

            return tangents;
        }

        /*
         * Draw bullets with a space between bullets listed in lineGeoformat.
         * If bulletAtStart true, forces first bullet to be drawn at lineGeoformat[0].
         */
        public static void DrawBulletsInLine(Image bullet, int space, List<Point> line, bool bulletAtStart, Graphics graphics)
        {
            // Offset of the next bullet from the current segment's start. It carries across
            // segment boundaries so spacing stays even around corners.
            float distanceFromSegmentStart = (bulletAtStart ? 0 : space);
            for (int i = 0; i < line.Count - 1; i++)
            {
                // A segment shorter than the pending offset gets no bullet and only subtracts its
                // length from the offset.
                if (LineViewManager.Distance(line[i], line[i + 1]) < distanceFromSegmentStart)
                {
                    distanceFromSegmentStart -= LineViewManager.Distance(line[i], line[i + 1]);
                    continue;
                }

                Point bulletPixel = LineViewManager.PointOnSegmentFromStart(line[i], line[i + 1], distanceFromSegmentStart);
                drawBulletInSegment(bullet, line[i], line[i + 1], bulletPixel, graphics);
                
                float bulletDistance = LineViewManager.Distance(line[i], bulletPixel);
                // Keeps adding bullets while more than one space remains before the segment end.
                // Positions are truncated to whole pixels, and each step is measured from the
                // truncated point.
                while (LineViewManager.Distance(line[i+1], bulletPixel) > space)
                {
                    bulletPixel = LineViewManager.PointOnSegmentFromStart(line[i], line[i + 1], bulletDistance + space);
                    drawBulletInSegment(bullet, line[i], line[i + 1], bulletPixel, graphics);
                    bulletDistance = LineViewManager.Distance(line[i], bulletPixel);
                }
                // Example: space 10 without bulletAtStart and segments of 25 and 30 pixels put
                // bullets at 10 and 20 with 5 pixels left. The next segment therefore starts at
                // offset 5 and gets bullets at 5, 15 and 25.
                distanceFromSegmentStart = space - LineViewManager.Distance(line[i + 1], bulletPixel);

            }
        }

        private static void drawBulletInSegment(Image bullet, Point segmentStart, Point segmentEnd, Point bulletPoint, Graphics graphics)
        {
            // GetSegmentPixelAngle counts counterclockwise but RotateTransform turns clockwise, so
            // the angle is mirrored. A segment pointing straight up (90°) rotates the bullet 270°
            // clockwise.
            double segmentAngleWest = 360 - GetSegmentPixelAngle(segmentStart, segmentEnd);
            Image rotatedBullet = LineViewManager.RotateImage(bullet, (float)segmentAngleWest, -1);
            // Centers the rotated copy on the bullet point, then disposes it, since RotateImage
            // returns a new bitmap on each call.
            graphics.DrawImage(rotatedBullet, new Point(bulletPoint.X - (rotatedBullet.Width / 2), bulletPoint.Y - (rotatedBullet.Height / 2)));
            rotatedBullet.Dispose();
        }
        #endregion Route
    }
}
