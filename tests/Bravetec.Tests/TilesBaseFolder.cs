/*
 * Builds a small TilesProcessor input tree in a fresh temp folder: three stop points, two straight
 * sections joined at stop 2, and the L1 stop order. It also writes routes with one malformed line,
 * stop names, extractions for direction R only, two bullet images and the 3-stops layers. The
 * label layers are drawn by DrawLabels through a GeoTransformation, so each label sits on the
 * pixel computed for its stop. Tests call Create and then reach the files through Input.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Bravetec.Commons.Map;
using Bravetec.TilesProcessor;

namespace Bravetec.Tests
{
    /// <summary>
    /// A small TilesProcessor base folder: line L1 runs straight from stop 1 (100,500) through
    /// stop 2 (500,500) to stop 3 (900,500); route L1-1-R goes 1, 2, 3 and route L1-2-A back, with
    /// no 3-stops extracts. The 3-stops layers are 200 x 200 pixels for the geoformat square
    /// (0,1000)-(1000,0).
    /// </summary>
    static class TilesBaseFolder
    {
        /// <summary>
        /// Index i is the stop with UUID i + 1, and DrawLabels takes these indexes.
        /// </summary>
        public static readonly PointF[] StopPositions = { new PointF(100, 500), new PointF(500, 500), new PointF(900, 500) };
        /// <summary>
        /// Top-left x,y then bottom-right x,y of the line view, as the tests read them back from
        /// L1-bounds.json.
        /// </summary>
        public const string ViewCorners = "50,700,950,300";

        public static string Input(string baseFolder)
        {
            return Path.Combine(baseFolder, "input");
        }

        public static string Create()
        {
            string baseFolder = TestFolder.Create();
            string input = Input(baseFolder);
            Directory.CreateDirectory(Path.Combine(input, "stops"));
            Directory.CreateDirectory(Path.Combine(input, "sections"));
            Directory.CreateDirectory(Path.Combine(input, "layers-3s"));

            for (int i = 0; i < 3; i++)
                File.WriteAllText(Path.Combine(input, "stops", (i + 1) + ".json"),
                    "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"properties\":{\"UUID\":\"" + (i + 1) + "\"},"
                    + "\"geometry\":{\"type\":\"Point\",\"coordinates\":[" + StopPositions[i].X + "," + StopPositions[i].Y + "]}}]}");
            writeSection(input, "L1-1-2", 100, 500);
            writeSection(input, "L1-2-3", 500, 900);
            File.WriteAllText(Path.Combine(input, "sections", "L1-sections.txt"), "1,2,3");
            // The third line has no colon, yet the generation tests still expect tracks for both
            // routes.
            File.WriteAllLines(Path.Combine(input, "routes.csv"), new[] { "L1-1-R:1;2;3", "L1-2-A:3;2;1", "bad line" });
            File.WriteAllLines(Path.Combine(input, "stop-names.csv"), new[] { "1,Gare", "2,Mairie", "3,Port" });
            File.WriteAllLines(Path.Combine(input, "extractions.csv"), new[] { "L1,R,1,0,1000", "L1,R,2,400,800", "L1,R,3,400,800" });
            savePng(Path.Combine(input, "bullet-stop.png"), 5, 5, g => g.Clear(Color.Blue));
            savePng(Path.Combine(input, "bullet-terminus.png"), 7, 7, g => g.Clear(Color.Red));

            string layers = Path.Combine(input, "layers-3s");
            File.WriteAllText(Path.Combine(layers, "bounds.json"), "{\"center\":{\"x\":500,\"y\":500},\"topleft\":{\"x\":0,\"y\":1000},\"bottomright\":{\"x\":1000,\"y\":0}}");
            // At 5 geoformat units per pixel, the dark green block covers x 300 to 700 and y 600
            // to 900, so (500,650) is green and (200,400) is gray.
            savePng(Path.Combine(layers, "map.png"), 200, 200, g => { g.Clear(Color.LightGray); g.FillRectangle(Brushes.DarkGreen, 60, 20, 80, 60); });
            // Stops 1 and 3 fall on pixels (20,100) and (180,100), so this 3-pixel-high bar runs
            // from stop 1 to stop 3 over rows 99 to 101.
            savePng(Path.Combine(layers, "L1-track.png"), 200, 200, g => g.FillRectangle(Brushes.Green, 20, 99, 161, 3));
            GeoTransformation threeStops = new GeoTransformation(new PointF(0, 1000), new PointF(1000, 0), new Size(200, 200));
            DrawLabels(Path.Combine(layers, "stops.png"), new Size(200, 200), threeStops, new[] { 1 });
            DrawLabels(Path.Combine(layers, "terminus.png"), new Size(200, 200), threeStops, new[] { 0, 2 });
            return baseFolder;
        }

        /// <summary>
        /// Draws an opaque label over the pixel of each given stop, on a transparent image.
        /// </summary>
        public static void DrawLabels(string path, Size size, GeoTransformation transformation, int[] stops)
        {
            savePng(path, size.Width, size.Height, g =>
            {
                foreach (int stop in stops)
                {
                    Point pixel = transformation.GeoformatToPixel(StopPositions[stop]);
                    // Draws a 14 x 9 block starting 4 pixels left of and above the stop; stop 2 at
                    // pixel (100,100) gives a block at (96,96), the position the generation test
                    // expects.
                    g.FillRectangle(Brushes.Black, pixel.X - 4, pixel.Y - 4, 14, 9);
                }
            });
        }

        private static void writeSection(string input, string name, int fromX, int toX)
        {
            // One point every 20 units with both ends included: 100 to 500 gives 400 / 20 + 1 = 21
            // points.
            IEnumerable<string> points = Enumerable.Range(0, (toX - fromX) / 20 + 1).Select(i => "[" + (fromX + 20 * i) + ",500]");
            File.WriteAllText(Path.Combine(input, "sections", name + ".json"),
                "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"properties\":{\"Section\":\"" + name + "\"},"
                + "\"geometry\":{\"type\":\"LineString\",\"coordinates\":[" + string.Join(",", points) + "]}}]}");
        }

        private static void savePng(string path, int width, int height, System.Action<Graphics> draw)
        {
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // The Graphics is disposed before Save so all drawing is in the bitmap, and the
                // ARGB bitmap starts transparent, so undrawn pixels keep alpha 0.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    draw(graphics);
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
