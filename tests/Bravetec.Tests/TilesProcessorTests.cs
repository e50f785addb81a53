/*
 * Runs TilesProcessor end to end on the TilesBaseFolder input. The tests cover command-line
 * argument errors, the line view layers made by FormCartoContentGeneration, full generation from
 * FormMain with its report, unknown lines, and partly transparent edges. They also check how
 * terminus labels are split from one another. The forms are driven directly: generate clicks the
 * button and pumps the message loop until the report text appears. Outputs are checked through
 * file lists sorted by ordinal order, .pos contents, pixel colours and report text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Bravetec.Commons.Map;
using Bravetec.TilesProcessor;
using Bravetec.TilesProcessor.Engine;
using Xunit;

namespace Bravetec.Tests
{
    public class TilesProcessorTests
    {
        private static string[] files(string folder, string pattern)
        {
            // Ordinal sorting keeps the expected arrays independent of directory order and
            // culture.
            return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Runs -r on the base folder and saves the line view layers.
        /// </summary>
        private static FormCartoContentGeneration generateLineViewLayers(string baseFolder)
        {
            string input = TilesBaseFolder.Input(baseFolder);
            // Takes the routes, the 3-stops bounds and the four view corner numbers, the same
            // arguments that -r takes.
            FormCartoContentGeneration form = new FormCartoContentGeneration(Path.Combine(input, "routes.csv"),
                Path.Combine(input, "layers-3s", "bounds.json"), TilesBaseFolder.ViewCorners.Split(','));
            form.Save();
            return form;
        }

        private static string generate(FormMain form)
        {
            form.buttonGenerate.PerformClick();
            // Generation may take long, so the message loop is pumped for up to 120 s until a
            // report appears.
            TestFolder.WaitFor(() => form.textBoxReport.Text.Length > 0, 120);
            return form.textBoxReport.Text;
        }

        [Fact]
        public void ProgramRefusesBadArguments()
        {
            // The first run lacks the view corners after the two files, and the second passes an
            // argument without a leading dash; each run prints one line.
            string output = ProgramOutput.Run(typeof(FormMain).Assembly, "-r", "routes.csv", "bounds.json") + ProgramOutput.Run(typeof(FormMain).Assembly, "r");
            Assert.Equal("Not enougth arguments for content generation (-r)\nArguments should start by -.\n", output);
        }

        [Fact]
        public void ContentGenerationWritesTheLineViewLayers()
        {
            string baseFolder = TilesBaseFolder.Create();
            string layers = Path.Combine(TilesBaseFolder.Input(baseFolder), "layers-l");
            using (FormCartoContentGeneration form = generateLineViewLayers(baseFolder))
            {
                Assert.Equal(new[] { "L1-bounds.json", "L1-map.png", "L1-track.png", "L1-transfo.json" }, files(layers, "*"));
                // Route L1-2-A goes 3, 2, 1 and needs section L1-3-2, which does not exist; the
                // message is shown but the layers are still written.
                Assert.Contains("No section file [" + Path.Combine(TilesBaseFolder.Input(baseFolder), "sections", "L1-3-2.json") + "]", form.textBoxMessages.Text);
                Assert.NotNull(form.pictureBoxPreview.Image);
                Assert.Equal(new Size(960, 560), form.pictureBoxLineView.Image.Size);
            }

            GeoImageBounds bounds = GeoImageBounds.DeserializeJsonFile(Path.Combine(layers, "L1-bounds.json"));
            Assert.Equal(new Point(50, 700), bounds.TopLeft);
            Assert.Equal(new Point(950, 300), bounds.BottomRight);
            GeoImageTransformation transfo = GeoImageTransformation.DeserializeJsonFile(Path.Combine(layers, "L1-transfo.json"));
            // Angle of the 960 x 560 image diagonal plus that of the view corners (dx 900, dy
            // -400): about 30.26 - 23.96 = 6.3 degrees.
            double expected = Math.Atan(560.0 / 960) + Math.Atan(-400.0 / 900);
            Assert.Equal(expected * 180 / Math.PI, transfo.rotation, 3);
            Assert.Equal(1, transfo.yCompression);

            // The engine's own transformation of these files puts every stop, and the line between
            // them, on the trace; the map is the 3-stops map turned under the view.
            GeoTransformation transformation = new GeoTransformation(bounds.TopLeft, bounds.BottomRight, new Size(960, 560), transfo.rotation, transfo.yCompression);
            using (Bitmap track = new Bitmap(Path.Combine(layers, "L1-track.png")))
            using (Bitmap map = new Bitmap(Path.Combine(layers, "L1-map.png")))
            {
                // Every 10 units from stop 1 to stop 3 along y 500 must land on an opaque track
                // pixel.
                for (int x = 100; x <= 900; x += 10)
                {
                    Point pixel = transformation.GeoformatToPixel(new PointF(x, 500));
                    Assert.Equal(255, track.GetPixel(pixel.X, pixel.Y).A);
                }
                Point aboveLine = transformation.GeoformatToPixel(new PointF(500, 600));
                // One hundred units above the line, the track layer must be transparent.
                Assert.Equal(0, track.GetPixel(aboveLine.X, aboveLine.Y).A);
                // (500,650) lies in the dark green block of the 3-stops map and (200,400) lies in
                // gray, so the map was turned under the view, not redrawn.
                Point inGreen = transformation.GeoformatToPixel(new PointF(500, 700 - 50));
                Assert.Equal(Color.DarkGreen.ToArgb(), map.GetPixel(inGreen.X, inGreen.Y).ToArgb());
                Point inGray = transformation.GeoformatToPixel(new PointF(200, 400));
                Assert.Equal(Color.LightGray.ToArgb(), map.GetPixel(inGray.X, inGray.Y).ToArgb());
            }
        }

        [Fact]
        public void GenerateBothViewsFromTheLayersAndReport()
        {
            string baseFolder = TilesBaseFolder.Create();
            // Only the saved layer files are needed, so the form is disposed at once.
            generateLineViewLayers(baseFolder).Dispose();
            // The line view's stop and terminus label layers, drawn over the stops' pixels.
            string layers = Path.Combine(TilesBaseFolder.Input(baseFolder), "layers-l");
            GeoImageTransformation transfo = GeoImageTransformation.DeserializeJsonFile(Path.Combine(layers, "L1-transfo.json"));
            // Uses the same corners, size and rotation as the generated layers, so the labels land
            // on the stops' pixels.
            GeoTransformation lineView = new GeoTransformation(new PointF(50, 700), new PointF(950, 300), new Size(960, 560), transfo.rotation, 1);
            TilesBaseFolder.DrawLabels(Path.Combine(layers, "L1-stops.png"), new Size(960, 560), lineView, new[] { 1 });
            TilesBaseFolder.DrawLabels(Path.Combine(layers, "L1-terminus.png"), new Size(960, 560), lineView, new[] { 0, 2 });

            string report;
            using (FormMain form = new FormMain())
            {
                form.Show();
                form.SetBaseFolder(baseFolder);
                Assert.Equal("L1", form.textBoxLines.Text);
                // Turning on the checks makes the check folder tested further down.
                form.checkBoxChecks.Checked = true;
                report = generate(form);
            }

            string tmp = Path.Combine(baseFolder, "tmp");
            string output = Path.Combine(baseFolder, "output");
            // 3-stops view: labels and their positions, sections cut at stop 2, route tracks.
            Assert.Subset(new HashSet<string>(files(Path.Combine(tmp, "stops-3s"), "*")), new HashSet<string> { "1-t.png", "1-t.png.pos", "2-n.png", "2-n.png.pos", "2-u-n.png", "2-u-n.png.pos", "3-t.png", "3-t.png.pos" });
            // The position of the stop 2 label is the top-left of its 14 x 9 block: pixel
            // (100,100) minus 4 on each axis.
            Assert.Equal("96,96", File.ReadAllText(Path.Combine(tmp, "stops-3s", "2-n.png.pos")));
            using (Bitmap label = new Bitmap(Path.Combine(tmp, "stops-3s", "2-n.png")))
                Assert.Equal(new Size(14, 9), label.Size);
            Assert.Equal(new[] { "L1-1-2.png", "L1-1-2.png.pos", "L1-2-3.png", "L1-2-3.png.pos" }, files(Path.Combine(tmp, "sections-3s"), "*"));
            // The track is cut at stop 2: L1-1-2 starts at the bar's left end (20,99), and L1-2-3
            // starts at column 101, just after stop 2's pixel column 100.
            Assert.Equal("20,99", File.ReadAllText(Path.Combine(tmp, "sections-3s", "L1-1-2.png.pos")));
            Assert.Equal("101,99", File.ReadAllText(Path.Combine(tmp, "sections-3s", "L1-2-3.png.pos")));
            // Both routes get a track although routes.csv also holds a malformed line.
            Assert.Equal(new[] { "L1-1-R-track.png", "L1-2-A-track.png" }, files(Path.Combine(tmp, "routes"), "*"));

            // Map tiles: stop 1 alone, stops 2 and 3 in one common tile.
            string maps = Path.Combine(output, "zoom-3s", "maps");
            Assert.Equal(new[] { "L1-C80_40.json", "L1-C80_40.png", "L1-R-1.json", "L1-R-1.png", "L1-commons.php" }, files(maps, "*"));
            // The exact text of each line is compared, spaces included.
            Assert.Equal(new[] { "<?php $commonNames =  array(", "\"L1-R-2\" => \"L1-C80_40\",", "\"L1-R-3\" => \"L1-C80_40\" ", "); ?>" }, File.ReadAllLines(Path.Combine(maps, "L1-commons.php")));
            GeoImageBounds tileBounds = GeoImageBounds.DeserializeJsonFile(Path.Combine(maps, "L1-R-1.json"));
            Assert.Equal(new Point(0, 1000), tileBounds.TopLeft);
            // 4800 by 2800 units for 960 by 560 pixels is 5 units per pixel, the same scale as the
            // 200 pixel 3-stops layers over 1000 units.
            Assert.Equal(new Point(4800, -1800), tileBounds.BottomRight);
            using (Bitmap tile = new Bitmap(Path.Combine(maps, "L1-R-1.png")))
                Assert.Equal(new Size(960, 560), tile.Size);

            // Track tiles: the identical ones of stops 2 and 3 merged.
            string tracks = Path.Combine(output, "zoom-3s", "tracks");
            Assert.Equal(new[] { "L1-1-R-1.png", "L1-C1.png", "L1-commons.php" }, files(tracks, "*"));
            Assert.Contains("\"L1-1-R-2\" => \"L1-C1\",", File.ReadAllLines(Path.Combine(tracks, "L1-commons.php")));

            Assert.Equal(new[] { "L1.png", "bounds.json" }, files(Path.Combine(baseFolder, "3stops-full"), "*"));
            using (Bitmap full = new Bitmap(Path.Combine(baseFolder, "3stops-full", "L1.png")))
            {
                // (60,100) is on the green track over gray map, (100,97) is inside stop 2's black
                // label, and (60,150) is bare map.
                Assert.Equal(Color.Green.ToArgb(), full.GetPixel(60, 100).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), full.GetPixel(100, 97).ToArgb());
                Assert.Equal(Color.LightGray.ToArgb(), full.GetPixel(60, 150).ToArgb());
            }
            Assert.Subset(new HashSet<string>(files(Path.Combine(baseFolder, "check", "zoom-3s"), "*")), new HashSet<string> { "stops.pos.png", "terminus.pos.png", "L1-cut.png", "L1-sections.png", "L1-1-R.map-track.png" });

            // Line view: labels, sections, route tracks, copied maps.
            Assert.Subset(new HashSet<string>(files(Path.Combine(tmp, "stops-l"), "*")), new HashSet<string> { "L1-1-t.png", "L1-2-n.png", "L1-3-t.png" });
            Assert.Equal(new[] { "L1-1-2.png", "L1-1-2.png.pos", "L1-2-3.png", "L1-2-3.png.pos" }, files(Path.Combine(tmp, "sections-l"), "*"));
            Assert.Equal(new[] { "L1-bounds.json", "L1-map.png", "L1-transfo.json" }, files(Path.Combine(output, "zoom-l", "maps"), "*"));
            Assert.NotEmpty(files(Path.Combine(output, "zoom-l", "tracks"), "L1-*.png"));

            // Report: the way without extracts, its stops named.
            Assert.StartsWith(">>> *************************\r\n>>> RAPPORT DE GENERATION", report);
            // Only direction R has extraction rows, so direction A is reported with its stops in
            // route order 3, 2, 1 and with names from stop-names.csv.
            Assert.Contains(">>> DELIMITATIONS DE LA VUE 3 ARRETS D'ARRETS NON TROUVES DANS UNE LIGNE\r\n  - Ligne [L1] : \r\n    - Sens [A] : 'Port' (3), 'Mairie' (2), 'Gare' (1)\r\n", report);
            Assert.DoesNotContain("LIGNES INCONNUES", report);
            Assert.DoesNotContain(">>> ARRETS NON TROUVES", report);
        }

        [Fact]
        public void UnknownLinesAndStopsAreReportedWithTheirNames()
        {
            string baseFolder = TilesBaseFolder.Create();
            generateLineViewLayers(baseFolder).Dispose();
            // Without this file L1 has no usable line view.
            File.Delete(Path.Combine(baseFolder, "input", "layers-l", "L1-transfo.json"));
            using (FormMain form = new FormMain())
            {
                form.Show();
                form.SetBaseFolder(baseFolder);
                // The list is comma separated with a space, and L9 has no input at all.
                form.textBoxLines.Text = "L1, L9";
                string report = generate(form);
                // L1 lacks its transformation file and its line view labels, L9 everything; the
                // 3-stops view of L1 is made all the same.
                Assert.Contains(">>> LIGNES INCONNUES\r\nL9, L1\r\n", report);
                Assert.Contains(">>> ARRETS NON TROUVES DANS UNE LIGNE\r\n  - Ligne [L1] : 'Gare' (1), 'Mairie' (2), 'Port' (3)\r\n", report);
                // The 3-stops view of L1 is still produced in full.
                Assert.Equal(new[] { "L1.png", "bounds.json" }, files(Path.Combine(baseFolder, "3stops-full"), "*"));
            }
        }

        /// <summary>
        /// Sets one row of pixels of an image to a partly transparent colour, as antialiasing does.
        /// </summary>
        private static void addAntialiasedEdge(string path, int x, int y, int width)
        {
            Bitmap bitmap;
            using (Bitmap file = new Bitmap(path))
                bitmap = new Bitmap(file);
            using (bitmap)
            {
                for (int i = x; i < x + width; i++)
                    bitmap.SetPixel(i, y, Color.FromArgb(247, 150, 150, 150));
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        [Fact]
        public void PartlyTransparentTrackAndLabelsAreCut()
        {
            string baseFolder = TilesBaseFolder.Create();
            string layers = Path.Combine(TilesBaseFolder.Input(baseFolder), "layers-3s");
            // Row 98 lies just above the track's top row 99 and spans its full 161 pixel width.
            addAntialiasedEdge(Path.Combine(layers, "L1-track.png"), 20, 98, 161);
            // Terminus labels of stops 1 and 3 start at (16,96) and (176,96), so row 95 lies just
            // above them, over their 14 pixel width.
            addAntialiasedEdge(Path.Combine(layers, "terminus.png"), 16, 95, 14);
            addAntialiasedEdge(Path.Combine(layers, "terminus.png"), 176, 95, 14);
            Exception error = null;
            using (FormMain form = new FormMain())
            {
                form.SetBaseFolder(baseFolder);
                EngineFilesGenerator engine = form.CreateEngine();
                // Engine and lines are fetched on the test thread before the form is disposed.
                string[] lines = form.Lines;
                // A fill that never ends must fail the test, not block the run.
                Thread generation = new Thread(() =>
                {
                    try
                    {
                        FormMain.Generate(engine, lines, true, false);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }) { IsBackground = true };
                generation.Start();
                Assert.True(generation.Join(TimeSpan.FromSeconds(60)), "The generation did not end");
            }
            // Exceptions from the worker thread are stored and checked here because the test
            // runner would not see them.
            Assert.Null(error);

            string tmp = Path.Combine(baseFolder, "tmp");
            // Each position moves up one row to 98 or 95, so the partly transparent rows count as
            // part of the track and the labels.
            Assert.Equal("20,98", File.ReadAllText(Path.Combine(tmp, "sections-3s", "L1-1-2.png.pos")));
            Assert.Equal("101,98", File.ReadAllText(Path.Combine(tmp, "sections-3s", "L1-2-3.png.pos")));
            Assert.Equal("16,95", File.ReadAllText(Path.Combine(tmp, "stops-3s", "1-t.png.pos")));
            Assert.Equal("176,95", File.ReadAllText(Path.Combine(tmp, "stops-3s", "3-t.png.pos")));
        }

        [Fact]
        public void LabelsAreCutApartFromTheStopMarkersAndStopsOffTheImageAreSkipped()
        {
            string baseFolder = TilesBaseFolder.Create();
            string input = TilesBaseFolder.Input(baseFolder);
            // Terminus 1 (20,100) and 3 (180,100) end their labels at the stop's pixel, and each
            // label's arm ends one pixel from where the other stop's marker is drawn.
            using (Bitmap terminus = new Bitmap(200, 200, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(terminus))
                {
                    graphics.FillRectangle(Brushes.Black, 10, 90, 11, 11);
                    graphics.FillRectangle(Brushes.Black, 10, 100, 1, 31);
                    graphics.FillRectangle(Brushes.Black, 10, 130, 174, 1);
                    graphics.FillRectangle(Brushes.Black, 183, 102, 1, 29);
                    graphics.FillRectangle(Brushes.Black, 170, 90, 11, 11);
                    graphics.FillRectangle(Brushes.Black, 170, 70, 1, 20);
                    graphics.FillRectangle(Brushes.Black, 23, 70, 148, 1);
                    graphics.FillRectangle(Brushes.Black, 23, 70, 1, 32);
                }
                terminus.Save(Path.Combine(input, "layers-3s", "terminus.png"), ImageFormat.Png);
            }
            // Stop 4 lies left of the image.
            File.WriteAllText(Path.Combine(input, "stops", "4.json"),
                "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"properties\":{\"UUID\":\"4\"},\"geometry\":{\"type\":\"Point\",\"coordinates\":[-100,500]}}]}");
            using (FormMain form = new FormMain())
            {
                form.SetBaseFolder(baseFolder);
                // Only the terminus separation step runs here.
                form.CreateEngine().Separate3StopsViewTerminus();
            }

            string labels = Path.Combine(baseFolder, "tmp", "stops-3s");
            Assert.Equal("10,90", File.ReadAllText(Path.Combine(labels, "1-t.png.pos")));
            // Each position is the top-left of one label's whole shape, arm included: (10,90) for
            // stop 1 and (23,70) for stop 3.
            Assert.Equal("23,70", File.ReadAllText(Path.Combine(labels, "3-t.png.pos")));
            Assert.False(File.Exists(Path.Combine(labels, "4-t.png")));
        }
    }
}
