/*
 * Checks the tile processor's rules on small inputs: route strings, stop extracts saved and
 * indexed, generated file paths, and line-view geometry. Each test builds its own data in memory
 * or in a fresh folder from TestFolder.Create, so no state passes between tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Bravetec.TilesProcessor;
using Bravetec.TilesProcessor.Engine;
using Xunit;

namespace Bravetec.Tests
{
    public class TilesRulesTests
    {
        [Fact]
        public void RoutesAreReadFromTheirLine()
        {
            // Before the colon come line id, a direction digit and the way. The stops after it
            // split on both ';' and ',' with empty pieces dropped, so 12;13,,14; yields exactly
            // 12, 13 and 14.
            Route route = Route.Extract("A321-1-R:12;13,,14;");
            Assert.Equal("A321", route.LineId);
            Assert.Equal("R", route.Way);
            Assert.True(route.Outward);
            Assert.Equal(new[] { "12", "13", "14" }, route.Stops);
            // Direction 1 reads as outward and 2 as not.
            Assert.False(Route.Extract("A321-2-A:12").Outward);
            // No stop list, a second colon, or a stop of 0 each give null rather than a partial
            // route.
            Assert.Null(Route.Extract("A321-1-R"));
            Assert.Null(Route.Extract("A321-1-R:12:13"));
            Assert.Null(Route.Extract("A321-1-R:12;0;13"));
        }

        [Fact]
        public void StopExtractsAreSavedLoadedAndGroupedByPosition()
        {
            string path = Path.Combine(TestFolder.Create(), "extractions.csv");
            // Each extract is built from line, way, stop, then X and Y, which become TopLeftRgf93.
            StopExtract.SaveStopExtracts(path, new List<StopExtract> {
                new StopExtract(new List<string> { "L1", "R", "1", "0", "1000" }),
                new StopExtract(new List<string> { "L1", "R", "2", "400", "800" }),
                new StopExtract(new List<string> { "L2", "A", "7", "400", "800" }) });
            // This hand-appended row is expected to stay out of the loaded set: the count below is
            // 3 and its lookup throws.
            File.AppendAllText(path, "\nL9,R,9,1,1\n");
            // A missing file gives null, not an exception.
            Assert.Null(StopExtract.LoadStopExtracts(path + ".missing"));

            StopExtracts extracts = new StopExtracts(StopExtract.LoadStopExtracts(path));
            Assert.Equal(3, extracts.Count);
            // Positions come back once each in first-seen order, though two extracts share (400,
            // 800).
            Assert.Equal(new[] { new Point(0, 1000), new Point(400, 800) }, extracts.GetPositions());
            Assert.Equal(new[] { "2", "7" }, extracts[new Point(400, 800)].Select(e => e.Stop));
            Assert.Equal(new Point(400, 800), extracts["L2", "A", "7"].TopLeftRgf93);
            Assert.Throws<KeyNotFoundException>(() => extracts["L9", "R", "9"]);

            // Same line, way and stop replaces the old extract: the count stays 3 and the position
            // becomes (5, 5).
            extracts.Add(new StopExtract(new List<string> { "L1", "R", "1", "5", "5" }));
            Assert.Equal(3, extracts.Count);
            Assert.Equal(new Point(5, 5), extracts["L1", "R", "1"].TopLeftRgf93);
            // Too few fields give an empty line id rather than an exception.
            Assert.Equal("", new StopExtract(new List<string> { "short" }).Line);
        }

        [Fact]
        public void GenerationPathsNameEveryFile()
        {
            GenerationPaths paths = new GenerationPaths();
            paths.BaseFolderPath = "base";
            // Paths hang off BaseFolderPath under input, tmp, output or check, with the view type
            // as suffix: l for Line, 3s for ThreeStops.
            Assert.Equal(Path.Combine("base", "input", "layers-l", "5-track.png"), paths.GetLineTrackImage("5", ViewType.Line));
            // In the three-stops view the label name omits the line id, which the line view below
            // prefixes; a true flag adds -u.
            Assert.Equal(Path.Combine("base", "tmp", "stops-3s", "12-u-n.png"), paths.GetTempStopNormalLabel("5", "12", true, ViewType.ThreeStops));
            Assert.Equal(Path.Combine("base", "tmp", "stops-l", "5-12-t.png"), paths.GetTempStopTerminusLabel("5", "12", false, ViewType.Line));
            Assert.Equal(Path.Combine("base", "tmp", "sections-l", "5-A-B-u.png"), paths.GetTempSectionImage("5", "A", "B", true, ViewType.Line));
            Assert.Equal(Path.Combine("base", "output", "zoom-3s", "maps", "5-C3_7"), paths.GetCommonSectionMapFilePathNoExtension("5", 3, 7));
            Assert.Equal(Path.Combine("base", "output", "zoom-l", "tracks", "5-commons.php"), paths.GetCommonSectionTrackDefinitionFile("5", ViewType.Line));
            Assert.Equal(Path.Combine("base", "check", "zoom-3s", "5-1-R-track.png"), paths.GetCheckRouteMap("5-1-R", ViewType.ThreeStops));
            // -u goes in before the extension; the line number is the part before -track.
            Assert.Equal(Path.Combine("dir", "5-track-u.png"), paths.GetUnservedLineImagePath(Path.Combine("dir", "5-track.png")));
            Assert.Equal("5", paths.GetLineNumberFromLineTrackImage(Path.Combine("dir", "5-track.png")));
            Assert.Equal("5-?-n.png", paths.GetStopLabelNormalPatternLineView("5"));

            paths.OutputFolder = "out";
            Assert.Equal(Path.Combine("out", "zoom-l", "maps"), paths.LineMapsOutputFolder);
            // OutputFolder moves the maps folder but not this view, which stays under the base.
            Assert.Equal(Path.Combine("base", "3stops-full", "5.png"), paths.GetFull3StopsLineView("5"));
        }

        [Fact]
        public void LineViewGeometry()
        {
            // (15, 3) lies past the end, so the distance is to (10, 0): sqrt(25 + 9) = 5.83 to 2
            // decimals. (4, 3) projects inside the segment, so its distance is its height, 3.
            Assert.Equal(5.83f, LineViewManager.DistanceToSegment(new PointF(0, 0), new PointF(10, 0), new PointF(15, 3)), 2);
            Assert.Equal(3f, LineViewManager.DistanceToSegment(new PointF(0, 0), new PointF(10, 0), new PointF(4, 3)));
            // Pixel y grows downward, so (10, -10) is up-right at 45, (-10, 10) down-left at 225,
            // straight down 270.
            Assert.Equal(45, LineViewManager.GetSegmentPixelAngle(new Point(0, 0), new Point(10, -10)), 6);
            Assert.Equal(225, LineViewManager.GetSegmentPixelAngle(new Point(0, 0), new Point(-10, 10)), 6);
            Assert.Equal(270, LineViewManager.GetSegmentPixelAngle(new Point(0, 0), new Point(0, 10)));

            // Stops cut the line into one section each, from the previous stop to the next.
            List<PointF> line = Enumerable.Range(0, 11).Select(i => new PointF(i * 10, 0)).ToList();
            List<List<PointF>> sections = LineViewManager.CutLineInStopSections(line, new List<PointF> { new PointF(0, 1), new PointF(45, 2), new PointF(100, 0) });
            // A section starts and ends at the stop points themselves and keeps the line vertices
            // between them.
            Assert.Equal(new[] { new PointF(0, 1), new PointF(10, 0), new PointF(20, 0), new PointF(30, 0), new PointF(40, 0), new PointF(45, 2) }, sections[0]);
            Assert.Equal(new PointF(45, 2), sections[1][0]);
            Assert.Equal(new PointF(100, 0), sections[1].Last());
            // A single stop at (0, 10) gives null instead of sections.
            Assert.Null(LineViewManager.CutLineInStopSections(line, new List<PointF> { new PointF(0, 10) }));

            // Bullets every 10 pixels along the polyline, the gap carried over its corners.
            using (Bitmap bullet = new Bitmap(1, 1))
            using (Bitmap canvas = new Bitmap(40, 40))
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                bullet.SetPixel(0, 0, Color.Black);
                // Bullets fall at x 5, 15 and 25; the 5 pixels left before the corner carry into
                // the vertical part, giving (30, 10) and (30, 20), and the end (30, 30) gets none.
                LineViewManager.DrawBulletsInLine(bullet, 10, new List<Point> { new Point(5, 5), new Point(30, 5), new Point(30, 30) }, true, graphics);
                List<Point> drawn = new List<Point>();
                for (int x = 0; x < 40; x++)
                    for (int y = 0; y < 40; y++)
                        if (canvas.GetPixel(x, y).A > 0)
                            drawn.Add(new Point(x, y));
                Assert.Equal(new[] { new Point(5, 5), new Point(15, 5), new Point(25, 5), new Point(30, 10), new Point(30, 20) }, drawn.OrderBy(p => p.X).ThenBy(p => p.Y));
            }
        }
    }
}
