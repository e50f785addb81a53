/*
 * Builds a rotated view of a rectangle given by four corner coordinates, from a map image with its
 * bounds and a routes file: one map layer and one transparent track layer per line. The
 * constructor sets up LineViewManager from the corners, draws the map through its
 * geoformat-to-pixel mapping, then draws each route onto its line's track and shows the map with
 * all tracks over it. Save writes the same map image for each line next to that line's track,
 * bounds and rotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Bravetec.TilesProcessor.Engine;
using Bravetec.TilesProcessor.GeoJson.Referential;
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor
{
    /// <summary>
    /// Makes the line view layers of the lines of a routes file (map, track, bounds and
    /// transformation), for the view whose geoformat corners are given.
    /// </summary>
    public class FormCartoContentGeneration : Form
    {
        /// <summary>
        /// The map and every track have this size, so the tracks stack on the map at 0,0.
        /// </summary>
        private const int LINE_VIEW_WIDTH = 960;
        private const int LINE_VIEW_HEIGHT = 560;

        private GenerationPaths paths = new GenerationPaths();
        private GeoImageBounds viewBounds = new GeoImageBounds();
        private LineViewManager lineViewManager;
        private Bitmap mapBitmap;
        /// <summary>
        /// One bitmap per line id, drawn on by every route of that line.
        /// </summary>
        private Dictionary<string, Bitmap> trackBitmaps = new Dictionary<string, Bitmap>();
        /// <summary>
        /// The frame image stamped along traces; half its width sets both the stamp step and the
        /// size of the stop dots.
        /// </summary>
        private Bitmap bullet = Properties.Resources.frame;

        internal PictureBox pictureBoxPreview;
        internal PictureBox pictureBoxLineView;
        internal TextBox textBoxMessages;

        /// <summary>
        /// The base folder is the parent of the routes file's folder: for base/input/routes.txt the
        /// input folder is base/input and the base folder is base. The corners are given as x and y
        /// of top-left, then x and y of bottom-right.
        /// </summary>
        public FormCartoContentGeneration(string routesFilepath, string geoImageBoundsPath, string[] topleftbottomright)
        {
            InitializeComponent();

            string inputFolder = Path.GetDirectoryName(Path.GetFullPath(routesFilepath));
            paths.BaseFolderPath = Path.GetDirectoryName(inputFolder);
            paths.InputFolder = inputFolder;

            // The cast truncates toward zero, so the corners lose their fraction: "-3.7" becomes
            // -3.
            viewBounds.TopLeft = new Point((int)float.Parse(topleftbottomright[0], CultureInfo.InvariantCulture), (int)float.Parse(topleftbottomright[1], CultureInfo.InvariantCulture));
            viewBounds.BottomRight = new Point((int)float.Parse(topleftbottomright[2], CultureInfo.InvariantCulture), (int)float.Parse(topleftbottomright[3], CultureInfo.InvariantCulture));
            PointF topLeft = viewBounds.TopLeft, bottomRight = viewBounds.BottomRight;

            // About 250 preview pixels for the half diagonal of the view.
            float halfDiagonal = Bravetec.Commons.Map.GeoTransformation.Distance(topLeft, bottomRight) / 2;
            // The factor is the half diagonal divided by 250, in the units of Distance, and at
            // least 1: 10000 gives 40, and anything under 500 gives 1.
            lineViewManager = new LineViewManager(Math.Max(1, (int)(halfDiagonal / 250)));
            // Corners and rotation are set here, before GeoformatToPixel is first called below.
            lineViewManager.SetLineViewCorners(topLeft, bottomRight);
            lineViewManager.CalculateRotationAngle(LINE_VIEW_WIDTH, LINE_VIEW_HEIGHT);
            lineViewManager.PreparePreviewPicture(pictureBoxPreview);
            lineViewManager.DrawPreviewLineViewRectangle();

            // The part of the map under the view, turned by the view's rotation: its corners are
            // taken through the view's scale.
            GeoImageBounds mapBounds = GeoImageBounds.DeserializeJsonFile(geoImageBoundsPath);
            mapBitmap = new Bitmap(LINE_VIEW_WIDTH, LINE_VIEW_HEIGHT);
            using (Bitmap map = new Bitmap(Path.Combine(Path.GetDirectoryName(geoImageBoundsPath), GenerationPaths.MapLayerImageName)))
            using (Graphics graphics = Graphics.FromImage(mapBitmap))
            {
                // DrawImage maps the map onto the parallelogram given by three destination points
                // (upper-left, upper-right, lower-left), so the view's rotation and scale turn the
                // image as they turn its corners.
                graphics.DrawImage(map, new Point[] {
                    lineViewManager.GeoformatToPixel(mapBounds.TopLeft),
                    lineViewManager.GeoformatToPixel(new PointF(mapBounds.BottomRight.X, mapBounds.TopLeft.Y)),
                    lineViewManager.GeoformatToPixel(new PointF(mapBounds.TopLeft.X, mapBounds.BottomRight.Y)) });
            }

            foreach (string routeLine in File.ReadAllLines(routesFilepath))
            {
                Route route = Route.Extract(routeLine);
                // Lines for which Route.Extract returns null are skipped.
                if (route != null)
                    drawRoute(route);
            }

            // The tracks are drawn onto a copy, so mapBitmap keeps the map alone for Save.
            Bitmap lineView = new Bitmap(mapBitmap);
            using (Graphics graphics = Graphics.FromImage(lineView))
            {
                foreach (Bitmap track in trackBitmaps.Values)
                    graphics.DrawImageUnscaled(track, 0, 0);
            }
            pictureBoxLineView.Image = lineView;
        }

        /// <summary>
        /// Draws the route's line stop to stop with the frame as bullet, spaced closer than its
        /// width so the trace is one stroke, and its stops, on the track of its line.
        /// </summary>
        private void drawRoute(Route route)
        {
            if (!trackBitmaps.ContainsKey(route.LineId))
                trackBitmaps.Add(route.LineId, new Bitmap(LINE_VIEW_WIDTH, LINE_VIEW_HEIGHT, PixelFormat.Format32bppArgb));
            // The line's track becomes the box's image before the manager is prepared with the
            // box; the last route drawn leaves its track there until the constructor shows the
            // composite.
            pictureBoxLineView.Image = trackBitmaps[route.LineId];
            lineViewManager.PrepareLineViewPicture(pictureBoxLineView);

            // n stops give n-1 sections; a missing section file is reported and skipped, which
            // leaves a gap in the trace.
            for (int i = 0; i < route.Stops.Count - 1; i++)
            {
                string sectionFile = paths.GetSectionFile(route.LineId, route.Stops[i], route.Stops[i + 1]);
                if (!File.Exists(sectionFile))
                {
                    report("No section file [" + sectionFile + "] for route [" + route.RouteId + "]");
                    continue;
                }
                List<PointF> points = Line.DeserializeJsonFile(sectionFile).GetPoints();
                lineViewManager.DrawPreviewLine(points);
                // The step is half the frame's width and at least 1: a 9-pixel frame gives 4, a
                // 1-pixel frame gives 1 rather than 0.
                lineViewManager.DrawBulletsInLine(bullet, Math.Max(1, bullet.Width / 2), true, lineViewManager.GeoformatToPixel(points));
            }
            foreach (string stop in route.Stops)
            {
                string stopFile = paths.GetStopPositionFile(stop);
                if (!File.Exists(stopFile))
                {
                    report("No stop file [" + stopFile + "] for route [" + route.RouteId + "]");
                    continue;
                }
                // Each stop is a black dot of half the frame's width; a missing stop file is
                // reported and skipped.
                lineViewManager.DrawPoint(Stop.DeserializeJsonFile(stopFile).GetPosition(), Brushes.Black, bullet.Width / 2, true);
            }
        }

        private void report(string message)
        {
            textBoxMessages.AppendText(message + Environment.NewLine);
        }

        /// <summary>
        /// Writes the map, track, bounds and transformation of each line into the line view layers.
        /// </summary>
        internal void Save()
        {
            Directory.CreateDirectory(paths.LayerLineViewImagesPath);
            GeoImageTransformation transformation = new GeoImageTransformation();
            // The rotation angle is in radians and is stored in degrees: π/6 becomes 30.
            transformation.rotation = (float)(lineViewManager.Scale.RotationAngle * 180 / Math.PI);
            transformation.yCompression = 1;
            // Each line gets the same map image, bounds and rotation next to its own track; with
            // no line drawn, only the message below is written.
            foreach (KeyValuePair<string, Bitmap> track in trackBitmaps)
            {
                mapBitmap.Save(paths.GetMapLayerLineViewFile(track.Key), ImageFormat.Png);
                track.Value.Save(paths.GetLineTrackImage(track.Key, ViewType.Line), ImageFormat.Png);
                // The files are named after the line id, as "<line id>-bounds.json" and "<line
                // id>-transfo.json".
                File.WriteAllText(Path.Combine(paths.LayerLineViewImagesPath, track.Key + "-bounds.json"), viewBounds.SerializeJson(), Encoding.UTF8);
                File.WriteAllText(Path.Combine(paths.LayerLineViewImagesPath, track.Key + "-transfo.json"), JsonConvert.SerializeObject(transformation), Encoding.UTF8);
            }
            report("Saved in [" + paths.LayerLineViewImagesPath + "]");
        }

        private void InitializeComponent()
        {
            pictureBoxPreview = new PictureBox();
            pictureBoxPreview.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxLineView = new PictureBox();
            pictureBoxLineView.SizeMode = PictureBoxSizeMode.AutoSize;
            FlowLayoutPanel pictures = new FlowLayoutPanel();
            pictures.Dock = DockStyle.Fill;
            pictures.AutoScroll = true;
            pictures.Controls.AddRange(new Control[] { pictureBoxPreview, pictureBoxLineView });

            Button buttonSave = new Button();
            buttonSave.Text = "Save";
            buttonSave.Dock = DockStyle.Right;
            buttonSave.Click += (s, e) => Save();
            textBoxMessages = new TextBox();
            textBoxMessages.Multiline = true;
            textBoxMessages.ReadOnly = true;
            textBoxMessages.ScrollBars = ScrollBars.Vertical;
            textBoxMessages.Dock = DockStyle.Fill;
            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 80;
            bottom.Controls.Add(textBoxMessages);
            bottom.Controls.Add(buttonSave);

            ClientSize = new Size(1280, 720);
            Controls.Add(pictures);
            Controls.Add(bottom);
            Text = "Line view content generation";
        }
    }
}
