/*
 * Turns geo-referenced map layer images into the pieces a map viewer assembles: stop and terminus
 * labels, per-section track images, full route tracks and fixed-size tiles. Labels and sections
 * are cut out by flood-filling the connected pixels around a stop's pixel position, cropping the
 * filled box, and writing its top-left corner to a sibling '.pos' file; pasteImage later redraws a
 * piece at that stored corner. Geographic positions become pixels through a GeoTransformation
 * built from bounds JSON and optional rotation JSON found next to each image. The generation steps
 * paste label and section images that must already exist on disk, and report missing ones.
 * OutputFolderPath must be set before any step that reports, because that setter creates the
 * report.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Bravetec.Commons.Reporting;
using Bravetec.Commons.View;
using Bravetec.TilesProcessor.GeoJson.Referential;

namespace Bravetec.TilesProcessor.Engine
{
    /// <summary>
    /// Progress and error messages go through the inherited sendInProgress... and progression
    /// methods. One instance keeps its paths, check flag and report across every step a caller runs
    /// on it.
    /// </summary>
    class EngineFilesGenerator : OperationInProgress
    {
        /// <summary>
        /// Colour painted over the whole connected line track in the control bitmap. In cutTrack,
        /// mask pixels of this colour are the ones a section fill may spread through.
        /// </summary>
        private readonly Color LINE_MASK_COLOR = Color.FromArgb(255, 0, 0);
        /// <summary>
        /// Colour of the short cut strokes drawn across the track at each interior stop. In
        /// cutTrack such mask pixels are copied but never expanded from, so each section's fill
        /// stops on them.
        /// </summary>
        private readonly Color LINE_CUT_MASK_COLOR = Color.FromArgb(0, 0, 255);

        /// <summary>
        /// Size in pixels of each tile cropped by extract; a tile's JSON bounds cover exactly this
        /// window.
        /// </summary>
        private const int SECTIONS_VIEW_WIDTH = 960;
        private const int SECTIONS_VIEW_HEIGHT = 560;

        /// <summary>
        /// Holds every folder and file name the steps use. BaseFolderPath and OutputFolderPath
        /// write into it, so they must be set before any step runs.
        /// </summary>
        private GenerationPaths paths = new GenerationPaths();
        private ErrorsReport report;

        /// <summary>
        /// Off by default. Only generateCheckImage and the route control maps in generateFullTracks
        /// depend on it; the '.pos.png' label checks and the '-cut.png' control images are saved
        /// regardless.
        /// </summary>
        private bool generateChecks = false;

        public string BaseFolderPath { set { paths.BaseFolderPath = value; } }

        public string OutputFolderPath
        {
            set
            {
                paths.OutputFolder = value;
                // The report is created here and nowhere else, so a step that declares an unknown
                // line, stop or section needs this setter to have run first. Setting it again
                // replaces the report, and Report then returns the new one.
                report = new ErrorsReport(paths.StopNamesFile);
            }
        }

        public bool GenerateChecks { set { generateChecks = value; } }

        public GenerationPaths Paths { get { return paths; } }

        public ErrorsReport Report { get { return report; } }

        #region Stops and termini separation

        /// <summary>
        /// Processes 'stops.png' of the 3 stops view with no line number, so every stop position
        /// file is handled, not one line's stops.
        /// </summary>
        public void Separate3StopsViewStops()
        {
            string imagePath = Path.Combine(paths.Layer3StopsViewImagesPath, "stops.png");
            separateLabels(imagePath, paths.StopLabels3StopsViewImagesTempFolder, paths.GetStopLabelNormalPattern3StopsView(), null, "bullet-stop.png", ViewType.ThreeStops);
            sendInProgressInformationMessage("End of 3 stops view stops separation");
        }

        /// <summary>
        /// Same pass for 'terminus.png', with the terminus label pattern and the terminus bullet,
        /// writing into the same temporary folder.
        /// </summary>
        public void Separate3StopsViewTerminus()
        {
            string imagePath = Path.Combine(paths.Layer3StopsViewImagesPath, "terminus.png");
            separateLabels(imagePath, paths.StopLabels3StopsViewImagesTempFolder, paths.GetStopLabelTerminusPattern3StopsView(), null, "bullet-terminus.png", ViewType.ThreeStops);
            sendInProgressInformationMessage("End of 3 stops view terminus separation");
        }

        /// <summary>
        /// One '*stops.png' per line. The line number taken from each file name both names the
        /// outputs and limits the stops processed to that line's sections list.
        /// </summary>
        public void SeparateLineViewStops()
        {
            var files = Directory.GetFiles(paths.LayerLineViewImagesPath, "*stops.png");
            foreach (var file in files)
            {
                var lineNumber = paths.GetLineNumberFromFilePath(file);
                separateLabels(file, paths.StopLabelsLineViewImagesTempFolder, paths.GetStopLabelNormalPatternLineView(lineNumber), lineNumber, "bullet-stop.png", ViewType.Line);
            }
            sendInProgressInformationMessage("End of line view stops separation");
        }

        public void SeparateLineViewTerminus()
        {
            var files = Directory.GetFiles(paths.LayerLineViewImagesPath, "*terminus.png");
            foreach (var file in files)
            {
                var lineNumber = paths.GetLineNumberFromFilePath(file);
                separateLabels(file, paths.StopLabelsLineViewImagesTempFolder, paths.GetStopLabelTerminusPatternLineView(lineNumber), lineNumber, "bullet-terminus.png", ViewType.Line);
            }
            sendInProgressInformationMessage("End of line view terminus separation");
        }

        /// <summary>
        /// Extracts one label image per stop from a label layer. Each stop is converted to a pixel,
        /// the connected non-transparent pixels around it are flood-copied to a blank bitmap, and
        /// the bounding box is saved as a PNG with a '.pos' corner file. A bullet copy named with
        /// '-u' is then saved, centred on the stop pixel. A missing layer or bounds file ends the
        /// call without output.
        /// </summary>
        private void separateLabels(string imagePath, string tempFolder, string fileNamePattern, string lineNumber, string bulletFileName, ViewType viewType)
        {
            if (!File.Exists(imagePath))
            {
                sendInProgressErrorMessage("No file [" + imagePath + "]!");
                return;
            }

            // Null means no filter, so every stop with a position file is processed. In a line
            // view it holds that line's stop ids; a missing sections file also leaves it null,
            // after the line has been reported unknown.
            string[] specificStops = null;

            // Chargement de la bullet
            Bitmap bullet = new Bitmap(Path.Combine(paths.InputFolder, bulletFileName));
            // Every bitmap in this class is set to 90 DPI, so drawing with DrawImageUnscaled does
            // not rescale pieces because of a resolution difference.
            bullet.SetResolution(90, 90);

            // Cas des stops "spécifiques"
            if (lineNumber != null)
            {
                specificStops = ExtractLineSections(lineNumber);
            }

            // Extraction des infos images
            var boundInfo = extractImageBoundsInfo(imagePath);
            if (boundInfo == null)
            {
                bullet.Dispose();
                return;
            }

            Bitmap bitmap = new Bitmap(imagePath);
            bitmap.SetResolution(90, 90);

            // Transformation géographique
            var transformation = new Bravetec.Commons.Map.GeoTransformation(boundInfo.TopLeft, boundInfo.BottomRight, bitmap.Size);
            // Rotation and y compression are optional. When no transfo JSON is found, the
            // bounds-only transformation built just above is kept.
            var transfoInfo = extractImageTransformationInfo(imagePath);
            if (transfoInfo != null)
            {
                transformation = new Bravetec.Commons.Map.GeoTransformation(boundInfo.TopLeft, boundInfo.BottomRight, bitmap.Size, transfoInfo.rotation, transfoInfo.yCompression);
            }

            // On charge les positions des stations dans l'image
            string[] positionFiles = Directory.GetFiles(paths.StopPositionsPath);
            initProgression((uint)positionFiles.Length);

            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            if (!Directory.Exists(paths.GetCheckFolder(viewType)))
            {
                Directory.CreateDirectory(paths.GetCheckFolder(viewType));
            }

            uint progressionCount = 1;

            // Same size and pixel format as the layer, and blank at first. It is both the copy
            // target and the fill's record of visited pixels, because a pixel whose target already
            // equals the source is skipped.
            Bitmap unmaskedBitmap = new Bitmap(bitmap.Width, bitmap.Height, bitmap.PixelFormat);
            unmaskedBitmap.SetResolution(90, 90);
            // The stop markers go on a copy kept for the control image, so that no later fill
            // reaches them.
            Bitmap checkBitmap = (Bitmap)bitmap.Clone();

            foreach (string positionFile in positionFiles)
            {
                // Récupération de la position de la station
                var stop = Stop.DeserializeJsonFile(positionFile);
                // The position file's name without extension is the stop id used for filtering and
                // for the output names.
                var stopId = Path.GetFileNameWithoutExtension(positionFile);

                // Pas de sections ou Station dans les caractéristiques de la ligne : on traite !
                if (specificStops == null || Array.IndexOf(specificStops, stopId) >= 0)
                {
                    // The pixel may fall outside the image; copyAdjacentPixels then returns an
                    // empty rectangle, which is reported just below.
                    var point = transformation.GeoformatToPixel(stop.GetPosition());

                    sendInProgressInformationMessage("Separating label of stop [" + stopId + "] at [" + point + "]...");

                    // Etape 1 : découpage de la station par parcourt des pixels de proche en proche
                    var stopLabelPosition = copyAdjacentPixels(point, new CopyData(bitmap, unmaskedBitmap));

                    if (stopLabelPosition.Width == 0 || stopLabelPosition.Height == 0)
                    {
                        sendInProgressErrorMessage("No stop label found at given pixel position");
                    }
                    else
                    {
                        // Cropping from the filled target rather than from the layer keeps only
                        // this label's pixels, without parts of other labels that lie inside the
                        // same box.
                        var newBitmap = unmaskedBitmap.Clone(stopLabelPosition, bitmap.PixelFormat);
                        newBitmap.SetResolution(90, 90);
                        // Clearing the box keeps this label out of later crops taken from the same
                        // shared target when their boxes overlap it.
                        eraseBitmap(unmaskedBitmap, stopLabelPosition);

                        // For example, a pattern 'a?.png' with stop id 'S1' gives 'aS1.png', and
                        // the bullet below is saved as 'aS1-u.png'.
                        string newLabelFile = Path.Combine(tempFolder, fileNamePattern.Replace("?", stopId));
                        newBitmap.Save(newLabelFile, System.Drawing.Imaging.ImageFormat.Png);
                        saveBitmapPosition(newLabelFile, stopLabelPosition);
                        newBitmap.Dispose();

                        // Etape 2 : nouvelle bullet
                        string newBulletFile = Path.Combine(tempFolder, fileNamePattern.Replace("?", stopId + "-u"));
                        bullet.Save(newBulletFile, System.Drawing.Imaging.ImageFormat.Png);
                        // Centres the bullet on the stop pixel. For an 11-pixel-wide bullet at x =
                        // 100, the corner is 100 - 5 + 1 = 96.
                        saveBitmapPosition(newBulletFile, new Rectangle(point.X - bullet.Width / 2 + 1, point.Y - bullet.Height / 2 + 1, bullet.Width, bullet.Height));
                        newBitmap.Dispose();
                    }

                    // Affichage d'un rectangle
                    Graphics.FromImage(checkBitmap).DrawRectangle(new Pen(Color.Red), point.X - 1, point.Y - 1, 3, 3);
                    Graphics.FromImage(checkBitmap).DrawString(stopId, new Font(FontFamily.GenericSansSerif, 12), Brushes.Red, point);

                    // On notifie qu'une progression a été effectuée
                    progression(progressionCount++);
                }
            }

            // Sauvegarde des images de controle
            checkBitmap.Save(Path.Combine(paths.GetCheckFolder(viewType), Path.GetFileNameWithoutExtension(imagePath) + ".pos.png"));

            bullet.Dispose();
            bitmap.Dispose();
            checkBitmap.Dispose();
            unmaskedBitmap.Dispose();
        }

        #endregion

        #region Sections separation

        /// <summary>
        /// Splits each '*-track.png' of the 3 stops view into one image per section of its line.
        /// </summary>
        public void Separate3StopsViewSectionsTracks()
        {
            var files = Directory.GetFiles(paths.Layer3StopsViewImagesPath, "*-track.png");
            foreach (var file in files)
            {
                separateLineSections(file, this.paths.Section3StopsViewImagesTempFolder, ViewType.ThreeStops);
            }
            sendInProgressInformationMessage("End of 3 stops view tracks separation");
        }

        public void SeparateLineViewSectionsTracks()
        {
            var files = Directory.GetFiles(paths.LayerLineViewImagesPath, "*-track.png");

            foreach (var file in files)
            {
                separateLineSections(file, this.paths.SectionLineViewImagesTempFolder, ViewType.Line);
            }
            sendInProgressInformationMessage("End of line view tracks separation");
        }

        /// <summary>
        /// Splits one line track image into per-section images. The connected track is painted red
        /// on a control copy, and a short blue stroke is drawn across it at each interior stop.
        /// cutTrack then flood-copies each section from a seed point, and the blue strokes bound
        /// each fill. The same seeds and mask are reused for the matching unserved track image when
        /// one exists.
        /// </summary>
        private void separateLineSections(string lineImagePath, string exportFolder, ViewType viewType)
        {
            var lineNumber = paths.GetLineNumberFromLineTrackImage(lineImagePath);
            // Null when the line has no sections file; ExtractLineSections has then already
            // reported the line unknown.
            var stops = ExtractLineSections(lineNumber);
            if (stops == null)
            {
                return;
            }

            if (!File.Exists(lineImagePath))
            {
                sendInProgressErrorMessage("No image file [" + lineImagePath + "]!");
                return;
            }

            // Extraction des infos images
            var boundInfo = extractImageBoundsInfo(lineImagePath);
            var transfoInfo = extractImageTransformationInfo(lineImagePath);
            if (boundInfo == null)
            {
                return;
            }

            Bitmap bitmap = new Bitmap(lineImagePath);
            bitmap.SetResolution(90, 90);

            // Transformation géographique
            var transformation = new Bravetec.Commons.Map.GeoTransformation(boundInfo.TopLeft, boundInfo.BottomRight, bitmap.Size);
            if (transfoInfo != null)
            {
                transformation = new Bravetec.Commons.Map.GeoTransformation(boundInfo.TopLeft, boundInfo.BottomRight, bitmap.Size, transfoInfo.rotation, transfoInfo.yCompression);
            }

            // Caractéristiques pour séparer les sections
            Pen separationHalfLimitPen = new Pen(LINE_CUT_MASK_COLOR, 1);

            // Par section : point du début + coordonnées RFG93 pour calcul de la droite position de la gare - 1er point et position de la gare - dernier point
            initProgression((uint)((stops.Length - 1) * 2));

            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }
            if (!Directory.Exists(paths.GetCheckFolder(viewType)))
            {
                Directory.CreateDirectory(paths.GetCheckFolder(viewType));
            }

            // Dessin des itinéaires
            generateCheckImage(viewType, lineNumber, stops, lineImagePath, transformation);

            // Création et sauvegarde de l'image de contrôle
            Bitmap controlBitmap = new Bitmap(bitmap);
            controlBitmap.SetResolution(90, 90);
            // controlBitmap starts as a copy of the track. The fill below therefore runs in paint
            // mode, where a pixel counts as done once it is red, not once it equals the source.
            Graphics controlGraphics = Graphics.FromImage(controlBitmap);

            // Sauvegarde de la trace sans subdivision
            System.Drawing.Point startPixel = getPointOnLine(stops, transformation);
            // Seeded at the second stop, or at (0,0) for lines with fewer than three stops. Only
            // track pixels connected to that seed turn red, and cutTrack later copies only red or
            // blue mask pixels. This fill must run before the blue strokes are drawn, because it
            // would repaint red any non-transparent track pixel lying under a stroke.
            copyAdjacentPixels(startPixel, new CopyData(bitmap, controlBitmap, LINE_MASK_COLOR));

            #region Découpage de la ligne sur chaque tronçon

            // Points du bitmap de découpe pour les sections servies (valeur = nom ligne + terminus départ + terminus arrivée)
            List<Point> sectionPoints = new List<Point>();
            // sectionNames and unservedSectionNames stay index-aligned with sectionPoints;
            // cutTrack pairs seeds and names by index.
            List<string> sectionNames = new List<string>();
            List<string> unservedSectionNames = new List<string>();

            // Parcours des segments (ne pas traiter le premier segment et le dernier)
            int progressionCount = 1;
            // An interior stop is where two sections meet, so each interior stop gets a cut. Stop
            // i seeds section i-1→i, and the last interior stop also seeds the final section. With
            // stops A,B,C,D: B seeds A→B, and C seeds both B→C and C→D, giving three seeds for
            // three sections.
            for (int i = 1; i < stops.Length - 1; i++)
            {
                try
                {
                    // Récupération de la position de la station
                    PointF stopPosition = Stop.DeserializeJsonFile(paths.GetStopPositionFile(stops[i])).GetPosition();

                    // Extrait d'un point avant et un point après la station milieu
                    PointF pointBefore, pointAfter;
                    searchPointsAroundStop(lineNumber, stops, i, stopPosition, out pointBefore, out pointAfter);

                    // Ligne de sépatation ET image de contrôle
                    drawSeparationLine(transformation, separationHalfLimitPen, controlGraphics, ref stopPosition, ref pointBefore, ref pointAfter);

                    // On stocke les points
                    sectionPoints.Add(transformation.GeoformatToPixel(pointBefore));
                    sectionNames.Add(paths.GetSectionName(lineNumber, stops[i - 1], stops[i], false));
                    unservedSectionNames.Add(paths.GetSectionName(lineNumber, stops[i - 1], stops[i], true));

                    // Sauvegarde des infos du dernier point
                    if (i == stops.Length - 2)
                    {
                        sectionPoints.Add(transformation.GeoformatToPixel(pointAfter));
                        sectionNames.Add(paths.GetSectionName(lineNumber, stops[i], stops[i + 1], false));
                        unservedSectionNames.Add(paths.GetSectionName(lineNumber, stops[i], stops[i + 1], true));

                        progression((uint)progressionCount++);
                    }
                }
                catch (Exception e)
                {
                    // A stop that fails, for example because of a missing position or section
                    // file, is reported, and the loop continues with the next stop.
                    sendInProgressErrorMessage("Error while processing section [" + stops[i] + "] > [" + stops[i + 1] + "] of line [" + lineNumber + "]: " + e.Message);
                }

                progression((uint)progressionCount++);
            }

            // Sauvegarde de l'image de contrôle
            string controlPath = Path.Combine(paths.GetCheckFolder(viewType), lineNumber + "-cut.png");
            controlBitmap.Save(controlPath);

            #endregion

            // Traitement du fichier de la ligne normale
            progressionCount = cutTrack(exportFolder, bitmap, controlBitmap, sectionPoints, sectionNames, progressionCount);
            bitmap.Dispose();

            // Traitement du fichier de la ligne non desservie
            string unservedFilePath = paths.GetUnservedLineImagePath(lineImagePath);
            if (File.Exists(unservedFilePath))
            {
                Bitmap unservedTrackBitmap = new Bitmap(unservedFilePath);
                unservedTrackBitmap.SetResolution(90, 90);
                // The unserved image is cut with the served track's mask and seeds, so it must
                // have the same size and geometry. Its pieces get the unserved section names.
                cutTrack(exportFolder, unservedTrackBitmap, controlBitmap, sectionPoints, unservedSectionNames, progressionCount);
                unservedTrackBitmap.Dispose();
            }
            controlBitmap.Dispose();
        }

        /// <summary>
        /// Cuts one track image into sections. For each seed, pixels are copied from
        /// trackImageBitmap into a blank bitmap wherever maskBitmap is red or blue at the same
        /// position. Blue pixels are copied but not expanded from, which stops each fill at the cut
        /// strokes. Each non-empty box is cropped to '&lt;section name&gt;.png' with its '.pos'
        /// corner file, then cleared from the blank bitmap so later crops do not carry it.
        /// </summary>
        private int cutTrack(string exportFolder, Bitmap trackImageBitmap, Bitmap maskBitmap, List<Point> sectionPoints, List<string> sectionNames, int progressionCount)
        {
            Bitmap unmaskedBitmap = new Bitmap(trackImageBitmap.Width, trackImageBitmap.Height, trackImageBitmap.PixelFormat);
            unmaskedBitmap.SetResolution(90, 90);

            for (int i = 0; i < sectionNames.Count; i++)
            {
                sendInProgressInformationMessage("Separating section [" + sectionNames[i] + "]...");

                var newSection = copyAdjacentPixels(sectionPoints[i], new CopyData(trackImageBitmap, unmaskedBitmap, maskBitmap, LINE_CUT_MASK_COLOR, LINE_MASK_COLOR));

                // An empty box only comes from a seed outside the image.
                if (newSection.Width > 0 && newSection.Height > 0)
                {
                    Bitmap newBitmap = unmaskedBitmap.Clone(newSection, trackImageBitmap.PixelFormat);
                    newBitmap.SetResolution(90, 90);
                    eraseBitmap(unmaskedBitmap, newSection);
                    string newLabelFile = Path.Combine(exportFolder, sectionNames[i] + ".png");
                    newBitmap.Save(newLabelFile, System.Drawing.Imaging.ImageFormat.Png);
                    newBitmap.Dispose();
                    newBitmap = null;
                    saveBitmapPosition(newLabelFile, newSection);
                }

                progression((uint)progressionCount++);
            }

            unmaskedBitmap.Dispose();
            unmaskedBitmap = null;

            return progressionCount;
        }

        /// <summary>
        /// On the sections entering and leaving a stop, picks a point more than 20 distance units
        /// away (as measured by GeoTransformation.Distance). The search walks away from the stop:
        /// backwards along the incoming polyline and forwards along the outgoing one. The two
        /// points give the track direction used for the cut stroke. If a polyline stays too close,
        /// an error is sent and the last point examined is returned. Section files are read only in
        /// from→to order here, unlike in pasteSection.
        /// </summary>
        private void searchPointsAroundStop(string lineNumber, string[] stops, int stopIndex, PointF stopPosition, out PointF pointBefore, out PointF pointAfter)
        {
            // On charge des points un peu en amont et un peu en aval
            var pointsBefore = Line.DeserializeJsonFile(paths.GetSectionFile(lineNumber, stops[stopIndex - 1], stops[stopIndex])).GetPoints();
            var pointsAfter = Line.DeserializeJsonFile(paths.GetSectionFile(lineNumber, stops[stopIndex], stops[stopIndex + 1])).GetPoints();

            sendInProgressInformationMessage("Cutting line of line at stop [" + stops[stopIndex] + "]...");

            // Parcours des segments en commençant par la fin
            int index = pointsBefore.Count - 1;
            pointBefore = pointsBefore[index--];
            while (Bravetec.Commons.Map.GeoTransformation.Distance(pointBefore, stopPosition) <= 20 && index-- > 0)
            {
                pointBefore = pointsBefore[index];
            }
            if (index < 0)
            {
                sendInProgressErrorMessage("No point found before stop #[" + stopIndex + "]");
            }

            // Parcours des segments en commençant par le début
            index = 0;
            pointAfter = pointsAfter[index++];
            while (Bravetec.Commons.Map.GeoTransformation.Distance(pointAfter, stopPosition) <= 20 && index++ < pointsAfter.Count - 2)
            {
                pointAfter = pointsAfter[index];
            }
            if (index > pointsAfter.Count - 2)
            {
                sendInProgressErrorMessage("No point found after stop #[" + stopIndex + "]");
            }
        }

        /// <summary>
        /// Draws each section polyline over a copy of the track image, alternating semi-transparent
        /// white and black so neighbouring sections can be told apart. Each section is labelled
        /// '&lt;line&gt;-&lt;from&gt;-&lt;to&gt;' at its first point, and its start stop gets a
        /// crossed circle and '&lt;stop&gt;*'. The result is saved as '&lt;line&gt;-sections.png'.
        /// A failing section is reported, and the others are still drawn.
        /// </summary>
        private void generateCheckImage(ViewType viewType, string lineNumber, string[] stops, string lineImagePath, Bravetec.Commons.Map.GeoTransformation transformation)
        {
            if (!generateChecks)
            {
                return;
            }

            Bitmap image = new Bitmap(lineImagePath);
            Graphics graphics = Graphics.FromImage(image);
            Pen whiteLinePen = new Pen(Color.FromArgb(126, Color.White), 3);
            Pen blackLinePen = new Pen(Color.FromArgb(126, Color.Black), 3);
            // The marker colour is the ColorHSV Invert of the track colour that getLineColor
            // samples at the second stop.
            Pen darkPen = new Pen(new ColorHSV(getLineColor(stops, transformation, image)).Invert());

            for (int i = 0; i < stops.Length - 1; i++)
            {
                try
                {
                    // Chargement des points
                    var sectionPoints = Line.DeserializeJsonFile(paths.GetSectionFile(lineNumber, stops[i], stops[i + 1])).GetPoints();

                    // Transformation en points bitmap
                    var bitmapPoints = new List<Point>();
                    foreach (var sectionPoint in sectionPoints)
                    {
                        bitmapPoints.Add(transformation.GeoformatToPixel(sectionPoint));
                    }

                    // Dessin du trait
                    graphics.DrawLines(i % 2 == 0 ? whiteLinePen : blackLinePen, bitmapPoints.ToArray());

                    // Description de la section
                    graphics.DrawString(lineNumber + "-" + stops[i] + "-" + stops[i + 1], new Font("Arial", 12), Brushes.Gray, bitmapPoints[0]);

                    // Repère de la position de l'arrêt
                    Point position = transformation.GeoformatToPixel(Stop.DeserializeJsonFile(paths.GetStopPositionFile(stops[i])).GetPosition());

                    graphics.DrawEllipse(darkPen, position.X - 4, position.Y - 4, 8, 8);
                    graphics.DrawLine(darkPen, position.X - 4, position.Y, position.X + 4, position.Y);
                    graphics.DrawLine(darkPen, position.X, position.Y - 4, position.X, position.Y + 4);

                    // Moves the stop label 20 pixels to the left of the marker centre.
                    position.X -= 20;

                    graphics.DrawString(stops[i] + "*", new Font("Arial", 10), new SolidBrush(darkPen.Color), position);
                }
                catch (Exception e)
                {
                    sendInProgressErrorMessage("Error while processing section [" + stops[i] + "] > [" + stops[i + 1] + "] of line [" + lineNumber + "]: " + e.Message);
                }
            }

            // Sauvegarde de l'image de contrôle avec les itinéraires
            string routesPath = Path.Combine(paths.GetCheckFolder(viewType), lineNumber + "-sections.png");
            image.Save(routesPath);

            image.Dispose();
        }

        private Color getLineColor(string[] stops, Bravetec.Commons.Map.GeoTransformation transformation, Bitmap bitmap)
        {
            var p = getPointOnLine(stops, transformation);
            // Returns gray when the line has fewer than three stops, and also when the second stop
            // maps exactly to pixel (0,0), since both cases give Point.Empty.
            return p != Point.Empty ? bitmap.GetPixel(p.X, p.Y) : Color.Gray;
        }

        private Point getPointOnLine(string[] stops, Bravetec.Commons.Map.GeoTransformation transformation)
        {
            // Takes the second stop, stops[1], as a point on the track. Point.Empty stands for
            // 'none' when the line has fewer than three stops.
            return (stops.Length >= 3) ? transformation.GeoformatToPixel(Stop.DeserializeJsonFile(paths.GetStopPositionFile(stops[1])).GetPosition()) : Point.Empty;
        }

        #endregion

        #region Lines tracks

        /// <summary>
        /// Builds one full-line image per line on the 3 stops view background. Sections and stop
        /// labels are pasted in travel order, so each stop label is pasted after both sections that
        /// meet at it and draws over the track. After all lines, the background's bounds JSON is
        /// written once for the geographic viewer.
        /// </summary>
        public void GenerateLine3StopsFullView(string[] lineNumbers)
        {
            if (!Directory.Exists(paths.Full3StopsLineViewFolder))
            {
                Directory.CreateDirectory(paths.Full3StopsLineViewFolder);
            }

            // Carte fond : chargement + passage du DPI à 90
            Bitmap backgroundMap = new Bitmap(paths.GetMapLayer3StopsViewFile());
            backgroundMap.SetResolution(90, 90);

            foreach (string lineNumber in lineNumbers)
            {
                this.sendInProgressInformationMessage("Processing line [" + lineNumber + "]...");

                // A missing sections file returns null here: the line is already declared unknown
                // and is skipped.
                string[] stops = this.ExtractLineSections(lineNumber);
                if (stops == null)
                {
                    continue;
                }

                // Each line starts from a fresh copy, so the shared background stays unchanged
                // between lines.
                Bitmap bitmap = new Bitmap(backgroundMap);
                Graphics bitmapGraphics = Graphics.FromImage(bitmap);

                for (int i = 1; i < stops.Length - 1; i++) // gare de départ et gare d'arrivée traitées dans i = 1 et i = n-2, pas dans la boucle
                {
                    // The first section and the first terminus are pasted only in the first
                    // iteration.
                    if (i == 1)
                    {
                        this.sendInProgressDebugMessage("   * Paste section [" + stops[0] + "]>[" + stops[1] + "]...");
                        pasteSection(bitmapGraphics, lineNumber, stops[0], stops[1], false, ViewType.ThreeStops);
                        this.sendInProgressDebugMessage("   * Paste terminus [" + stops[0] + "]...");
                        pasteStopTerminus(bitmapGraphics, lineNumber, stops[0], false, ViewType.ThreeStops);
                    }

                    this.sendInProgressDebugMessage("   * Paste section [" + stops[i] + "]>[" + stops[i + 1] + "]...");
                    pasteSection(bitmapGraphics, lineNumber, stops[i], stops[i + 1], false, ViewType.ThreeStops);
                    this.sendInProgressDebugMessage("   * Paste stop [" + stops[i] + "]...");
                    pasteStopNormal(bitmapGraphics, lineNumber, stops[i], false, ViewType.ThreeStops);
                }
                this.sendInProgressDebugMessage("   * Paste terminus [" + stops[stops.Length - 1] + "]...");
                pasteStopTerminus(bitmapGraphics, lineNumber, stops[stops.Length - 1], false, ViewType.ThreeStops);

                bitmap.Save(paths.GetFull3StopsLineView(lineNumber));
                bitmap.Dispose();
                bitmap = null;
            }

            // On sauvegarde les infos sur les boundaries pour le viewer geographique
            var boundInfo = extractImageBoundsInfo(paths.GetMapLayer3StopsViewFile());
            if (boundInfo != null)
            {
                File.WriteAllText(this.paths.Full3StopsLineViewBoundsPath, boundInfo.SerializeJson(), Encoding.UTF8);
            }

            backgroundMap.Dispose();
        }

        /// <summary>
        /// Writes a track image for each route of the listed lines into the 3 stops temporary
        /// tracks folder, using the 3 stops map layer for the canvas size.
        /// </summary>
        public void GenerateRouteMaps(string[] lineNumbers)
        {
            foreach (var lineNumber in lineNumbers)
            {
                this.generateFullTracks(lineNumber, paths.Tracks3StopsViewImagesTempFolder, paths.GetMapLayer3StopsViewFile(), ViewType.ThreeStops);
            }
        }

        /// <summary>
        /// Regenerates line view route tracks only for lines that have a '*-track.png' layer and
        /// also appear in lineNumbers. Their old outputs, whose names start with the line number,
        /// are deleted first. optimizeFiles then deduplicates the whole output folder, including
        /// files of lines not regenerated in this call.
        /// </summary>
        public void GenerateLineViewTracks(string[] lineNumbers)
        {
            // Récupération du nom des fichiers des lignes
            string[] files = Directory.GetFiles(paths.LayerLineViewImagesPath, "*-track.png");

            if (!Directory.Exists(paths.LineTracksOutputFolder))
            {
                Directory.CreateDirectory(paths.LineTracksOutputFolder);
            }

            foreach (var file in files)
            {
                var lineNumber = paths.GetLineNumberFromFilePath(file);

                if (Array.IndexOf(lineNumbers, lineNumber) >= 0)
                {
                    this.cleanDirectory(paths.LineTracksOutputFolder, lineNumber);
                    this.generateFullTracks(lineNumber, paths.LineTracksOutputFolder, paths.GetMapLayerLineViewFile(lineNumber), ViewType.Line);
                }
            }

            initProgression((uint)files.Length);
            optimizeFiles(paths.LineTracksOutputFolder, 0, ViewType.Line);

            sendInProgressInformationMessage("End of line view tracks generation");
        }

        /// <summary>
        /// Draws each route of one line onto a transparent canvas the size of the map layer and
        /// saves it under the route id. In the line view, the parts of the line the route does not
        /// serve are pasted first in their unserved variants, and the route's own sections and
        /// labels are pasted over them. With generateChecks set, the canvas is also drawn over the
        /// map layer and saved as a control map.
        /// </summary>
        void generateFullTracks(string lineNumber, string exportFolder, string mapFilePath, ViewType viewType)
        {
            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }
            if (!Directory.Exists(paths.GetCheckFolder(viewType)))
            {
                Directory.CreateDirectory(paths.GetCheckFolder(viewType));
            }

            // Chargement des itinéraires
            List<Route> routes = loadRoutes();

            // Récupération du nom des fichiers des arrêts
            string[] stops = ExtractLineSections(lineNumber);
            if (stops == null)
            {
                sendInProgressErrorMessage("No sections found for line [" + lineNumber + "]");
                report.DeclareUnknownLine(lineNumber);
                return;
            }

            // Parcours des itinéraires de lignes
            initProgression((uint)routes.Count);
            uint progressionCount = 0;
            foreach (Route route in routes)
            {
                progression(progressionCount++);

                // Filtre de génération en fonction du numéro de ligne
                if (lineNumber != null && lineNumber != route.LineId)
                {
                    continue;
                }

                this.sendInProgressInformationMessage("Processing route [" + route.RouteId + "]...");

                // Chargement fichier de base de la carte
                Bitmap routeBitmap = new Bitmap(mapFilePath);
                // Passage du DPI à 90 => trace = 4096 x 2284 pixels
                routeBitmap.SetResolution(90, 90);

                // A 32-bit ARGB canvas starts fully transparent, so only pasted pieces are opaque
                // in the saved track.
                Bitmap finalBitmap = new Bitmap(routeBitmap.Width, routeBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                finalBitmap.SetResolution(90, 90);
                Graphics finalBitmapGraphics = Graphics.FromImage(finalBitmap);

                // Terminii et arrêts des parties non desservies par ce tracé
                if (viewType == ViewType.Line)
                {
                    for (int stopIndex = 0; stopIndex < stops.Length - 1; stopIndex++)
                    {
                        // Injection tracés hors tracé effectué : tracés partiels
                        if (!route.Stops.Contains(stops[stopIndex]) || !route.Stops.Contains(stops[stopIndex + 1]))
                        {
                            pasteSection(finalBitmapGraphics, lineNumber, stops[stopIndex], stops[stopIndex + 1], true, viewType);
                        }
                    }

                    for (int stopIndex = 0; stopIndex < stops.Length; stopIndex++)
                    {
                        // Partie du parcours non desservie : terminus
                        if (!route.Stops.Contains(stops[stopIndex]))
                        {
                            // Only the line's first and last stops use the terminus label; an
                            // unserved interior stop uses the normal one.
                            if (stopIndex == 0 || stopIndex == stops.Length - 1)
                            {
                                pasteStopTerminus(finalBitmapGraphics, lineNumber, stops[stopIndex], true, viewType);
                            }
                            else
                            {
                                pasteStopNormal(finalBitmapGraphics, lineNumber, stops[stopIndex], true, viewType);
                            }
                        }
                    }
                }

                #region Découpage de la ligne sur chaque tronçon

                // Same pasting order as the full line view, applied to the route's own stops, so
                // the route's first and last stops get terminus labels.
                for (int stopIndex = 1; stopIndex < route.Stops.Count - 1; stopIndex++)
                {
                    if (stopIndex == 1)
                    {
                        this.sendInProgressDebugMessage("   * Paste section [" + route.Stops[0] + "]>[" + route.Stops[1] + "]...");
                        pasteSection(finalBitmapGraphics, lineNumber, route.Stops[0], route.Stops[1], false, viewType);
                        this.sendInProgressDebugMessage("   * Paste terminus [" + route.Stops[0] + "]...");
                        pasteStopTerminus(finalBitmapGraphics, lineNumber, route.Stops[0], false, viewType);
                    }

                    this.sendInProgressDebugMessage("   * Paste section [" + route.Stops[stopIndex] + "]>[" + route.Stops[stopIndex + 1] + "]...");
                    pasteSection(finalBitmapGraphics, lineNumber, route.Stops[stopIndex], route.Stops[stopIndex + 1], false, viewType);
                    this.sendInProgressDebugMessage("   * Paste stop [" + route.Stops[stopIndex] + "]...");
                    pasteStopNormal(finalBitmapGraphics, lineNumber, route.Stops[stopIndex], false, viewType);
                }
                this.sendInProgressDebugMessage("   * Paste terminus [" + route.Stops[route.Stops.Count - 1] + "]...");
                pasteStopTerminus(finalBitmapGraphics, lineNumber, route.Stops[route.Stops.Count - 1], false, viewType);

                #endregion

                // Sauvegarde des traces seules
                finalBitmap.Save(paths.GetRouteTrack(route.RouteId, viewType));

                // Sauvegarde des images de controle
                if (generateChecks)
                {
                    // The map image is changed only after the track-only image has been saved.
                    Graphics.FromImage(routeBitmap).DrawImageUnscaled(finalBitmap, new Point(0, 0));
                    routeBitmap.Save(paths.GetCheckRouteMap(route.RouteId + ".map", viewType));
                }

                // Libération des bitmaps
                finalBitmapGraphics.Dispose();
                finalBitmap.Dispose();
                finalBitmap = null;
                routeBitmap.Dispose();
                routeBitmap = null;
            }

            progression(progressionCount++);
        }

        void pasteStopNormal(Graphics bitmapGraphics, string lineNumber, string stopId, bool unserved, ViewType viewType)
        {
            // A missing label file is reported as an unknown stop, and the canvas is left
            // unchanged.
            string imageToPastePath = paths.GetTempStopNormalLabel(lineNumber, stopId, unserved, viewType);
            if (!File.Exists(imageToPastePath))
            {
                report.DeclareUnknownStop(lineNumber, stopId);
                sendInProgressErrorMessage("No normal stop label found while pasting file [" + imageToPastePath + "]");
                return;
            }

            pasteImage(bitmapGraphics, imageToPastePath);
        }

        void pasteStopTerminus(Graphics bitmapGraphics, string lineNumber, string stopId, bool unserved, ViewType viewType)
        {
            // Same handling as for normal stops, with the terminus label path.
            string imageToPastePath = paths.GetTempStopTerminusLabel(lineNumber, stopId, unserved, viewType);
            if (!File.Exists(imageToPastePath))
            {
                report.DeclareUnknownStop(lineNumber, stopId);
                sendInProgressErrorMessage("No terminus stop label found while pasting file [" + imageToPastePath + "]");
                return;
            }

            pasteImage(bitmapGraphics, imageToPastePath);
        }

        void pasteSection(Graphics bitmapGraphics, string lineNumber, string fromStop, string toStop, bool unserved, ViewType viewType)
        {
            // The section image is looked up in from→to order, then in to→from order. A section
            // missing in both orders is declared unknown in the report, except for unserved
            // sections outside the line view, where no report is made.
            string imageToPastePath = paths.GetTempSectionImage(lineNumber, fromStop, toStop, unserved, viewType);
            if (!File.Exists(imageToPastePath))
            {
                // On cherche l'inverse, les tronçons ne sont que dans un sens
                imageToPastePath = paths.GetTempSectionImage(lineNumber, toStop, fromStop, unserved, viewType);
                if (!File.Exists(imageToPastePath))
                {
                    // Dans la vue troncons, on ne peux pas calculer le tracé non parcouru pour faire des index cohérents.
                    if (viewType != ViewType.Line && unserved)
                    {
                        // On ignore l'erreur
                    }
                    else
                    {
                        report.DeclareUnknownSection(lineNumber, fromStop, toStop);
                        sendInProgressErrorMessage("No section image found while pasting file [" + imageToPastePath + "] (or inverse)");
                        return;
                    }
                }
            }

            pasteImage(bitmapGraphics, imageToPastePath);
        }

        #endregion

        #region Sections in 3 stops view

        /// <summary>
        /// Génère les images des sections tracées en reliant les stations (pas la trace de la livrée).
        /// </summary>
        public void Generate3StopsViewMapBackgrounds()
        {
            if (!Directory.Exists(paths.OutputFolder))
            {
                Directory.CreateDirectory(paths.OutputFolder);
            }
            if (!Directory.Exists(paths.SectionsMapOutputFolder))
            {
                Directory.CreateDirectory(paths.SectionsMapOutputFolder);
            }
            // With a null line number, every file directly in the sections map folder is deleted
            // before any tile is written.
            cleanDirectory(paths.SectionsMapOutputFolder, null);
            Dictionary<string, List<string>> commonDefinitionFiles = new Dictionary<string, List<string>>();

            // 1. Vue carte fond 3 stops
            Bitmap backgroundBitmap = new Bitmap(paths.GetMapLayer3StopsViewFile());
            backgroundBitmap.SetResolution(90, 90);
            var backgroundBounds = extractImageBoundsInfo(paths.GetMapLayer3StopsViewFile());
            // Without bounds for the background, the call ends before any tile is written.
            if (backgroundBounds == null)
            {
                backgroundBitmap.Dispose();
                return;
            }
            // No rotation or y compression is applied to the background, unlike in the label and
            // section steps.
            var backgroundTransformation = new Bravetec.Commons.Map.GeoTransformation(backgroundBounds.TopLeft, backgroundBounds.BottomRight, backgroundBitmap.Size);

            // 2. Extraction du fichier maitre des tuiles
            StopExtracts stopExtracts = new StopExtracts(StopExtract.LoadStopExtracts(paths.StopExtractionsFile));
            initProgression((uint)stopExtracts.Count);
            uint progressionCount = 1;

            // 3. Extraction des images tuiles
            foreach (Point point in stopExtracts.GetPositions())
            {
                // Extracts are grouped by tile position. Several extracts at one position share a
                // single tile instead of each getting its own.
                List<StopExtract> extracts = stopExtracts[point];
                var firstExtract = extracts[0];
                if (extracts.Count == 1) // cas des stations qui ne sont pas terminus
                {
                    sendInProgressInformationMessage("Processing stop [" + firstExtract.Stop + "] of line [" + firstExtract.Line + "] way [" + firstExtract.Way + "]...");

                    var rootFileNameMap = paths.GetSectionMapFilePathNoExtension(firstExtract.Line, firstExtract.Way, firstExtract.Stop);

                    // Extraction standard
                    extract(backgroundBitmap, backgroundTransformation, firstExtract, rootFileNameMap, true);

                    // On notifie qu'une progression a été effectuée
                    progression(progressionCount++);
                }
                else
                {
                    // Premièrement on extrait le point commun. L'extrait sera celui du premier élément
                    Point pixel = backgroundTransformation.GeoformatToPixel(new PointF(point.X, point.Y));
                    // Convention spécifique : débordement sur la première station
                    string commonRootFileNameMap = paths.GetCommonSectionMapFilePathNoExtension(firstExtract.Line, pixel.X, pixel.Y);
                    string commonRootFileName = Path.GetFileName(commonRootFileNameMap);
                    extract(backgroundBitmap, backgroundTransformation, firstExtract, commonRootFileNameMap, true);

                    // set map in list, key = line number / value = list of strings, one per stop area
                    foreach (StopExtract extraction in stopExtracts[point])
                    {
                        sendInProgressInformationMessage("Processing stop [" + extraction.Stop + "] of line [" + extraction.Line + "] way [" + extraction.Way + "] in common file [" + commonRootFileName + "]...");

                        if (!commonDefinitionFiles.ContainsKey(extraction.Line))
                        {
                            commonDefinitionFiles.Add(extraction.Line, new List<string>());
                        }
                        // Each entry maps the name the stop's tile would have had alone to the
                        // common tile name, as a PHP array line. All entries of a shared position
                        // go into the first extract's line list.
                        commonDefinitionFiles[firstExtract.Line].Add("\"" + Path.GetFileName(paths.GetSectionMapFilePathNoExtension(extraction.Line, extraction.Way, extraction.Stop)) + "\" => \""+ commonRootFileName + "\","); // eg : "TUR-33-22	" => "33~22#TUR.png",

                        // On notifie qu'une progression a été effectuée
                        progression(progressionCount++);
                    }
                }
            }

            // Serialisation des tableaux des images communes
            foreach (var pair in commonDefinitionFiles)
            {
                // Wraps the entries in a PHP '$commonNames' array. The header comes first, commas
                // in the last entry become spaces so no trailing comma remains, and the closing
                // line comes last. For example, '"a" => "c",' and '"b" => "c",' become the header,
                // the first entry unchanged, '"b" => "c" ', and the footer.
                pair.Value.Insert(0, "<?php $commonNames =  array(");
                pair.Value[pair.Value.Count - 1] = pair.Value[pair.Value.Count - 1].Replace(',', ' ');
                pair.Value.Add("); ?>");
                File.WriteAllLines(paths.GetCommonSectionDefinitionFile(pair.Key), pair.Value.ToArray());
            }

            backgroundBitmap.Dispose();
        }

        /// <summary>
        /// Crops a SECTIONS_VIEW_WIDTH × SECTIONS_VIEW_HEIGHT window whose top-left is the
        /// extract's TopLeftRgf93 corner in pixels, and saves it as '&lt;root&gt;.png'. Parts of
        /// the window outside the source stay transparent, because the new bitmap starts blank.
        /// With saveTileInfo, '&lt;root&gt;.json' stores the window's geo bounds: a corner pixel of
        /// (100, 50) gives a bottom-right pixel of (1060, 610), converted back to geo units and
        /// truncated to integers.
        /// </summary>
        private static void extract(Bitmap bitmap, Bravetec.Commons.Map.GeoTransformation transformation, StopExtract stopExtract, string rootFileName, bool saveTileInfo)
        {
            // Extraction standard
            Point pixelTarget = transformation.GeoformatToPixel(stopExtract.TopLeftRgf93);

            System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(SECTIONS_VIEW_WIDTH, SECTIONS_VIEW_HEIGHT);
            newBitmap.SetResolution(90, 90);
            Graphics newBitmapGraphics = Graphics.FromImage(newBitmap);
            // The source rectangle is in pixels and is copied 1:1 to the tile's origin.
            newBitmapGraphics.DrawImage(bitmap, 0, 0, new Rectangle(pixelTarget, new Size(SECTIONS_VIEW_WIDTH, SECTIONS_VIEW_HEIGHT)), GraphicsUnit.Pixel);
            newBitmapGraphics.Dispose();
            newBitmap.Save(rootFileName + ".png", System.Drawing.Imaging.ImageFormat.Png);
            newBitmap.Dispose();
            newBitmap = null;

            if (saveTileInfo)
            {
                PointF bottomRight = transformation.PixelToGeoformat(new Point(pixelTarget.X + SECTIONS_VIEW_WIDTH, pixelTarget.Y + SECTIONS_VIEW_HEIGHT));
                GeoImageBounds bounds = new GeoImageBounds();
                bounds.TopLeft = stopExtract.TopLeftRgf93;
                bounds.BottomRight = new Point((int)bottomRight.X, (int)bottomRight.Y);
                File.WriteAllText(rootFileName + ".json", bounds.SerializeJson(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// For each route of the listed lines, crops one tile per route stop out of the route's
        /// track image, using the same windows as the background tiles but writing no JSON bounds.
        /// Identical tiles are then deduplicated. Old tiles of the listed lines are deleted first.
        /// </summary>
        public void Generate3StopsViewTracks(string[] lineNumbers)
        {
            if (!Directory.Exists(paths.OutputFolder))
            {
                Directory.CreateDirectory(paths.OutputFolder);
            }

            if (!Directory.Exists(paths.SectionTracksOutputFolder))
            {
                Directory.CreateDirectory(paths.SectionTracksOutputFolder);
            }
            foreach (string lineNumber in lineNumbers)
            {
                cleanDirectory(paths.SectionTracksOutputFolder, lineNumber);
            }

            // 2. Extraction du fichier maitre des tuiles
            StopExtracts stopExtracts = new StopExtracts(StopExtract.LoadStopExtracts(paths.StopExtractionsFile));

            // 1. Extraction des infos du fichier json des itinéraires
            List<Route> routes = loadRoutes();
            initProgression((uint)(routes.Count * 3));
            uint progressionCount = 0;
            foreach (Route route in routes)
            {
                progression(progressionCount++);

                // Filtre de génération en fonction du numéro de ligne
                if (lineNumbers != null && Array.IndexOf(lineNumbers, route.LineId) <= -1)
                {
                    continue;
                }

                // Processing de l'itinéraire (== ligne + sens)
                this.sendInProgressInformationMessage("Processing route [" + route.RouteId + "]...");

                // Chargement fichier de base de la carte
                Bitmap currentBitmap = new Bitmap(paths.GetTempRouteMap(route.RouteId));
                // Passage du DPI à 90 => trace = 4096 x 2284 pixels
                currentBitmap.SetResolution(90, 90);

                // The pixel mapping comes from the bounds of the line's 3 stops track image,
                // applied at the route image's size, so both images need the same geometry.
                var imageBoundInfo = extractImageBoundsInfo(this.paths.GetLineTrackImage(route.LineId, ViewType.ThreeStops));
                var transformation = new Bravetec.Commons.Map.GeoTransformation(imageBoundInfo.TopLeft, imageBoundInfo.BottomRight, currentBitmap.Size);

                for (int stopIndex = 0; stopIndex < route.Stops.Count; stopIndex++)
                {
                    StopExtract extraction = null;
                    try
                    {
                        // A stop with no extract for this line and way is reported and skipped,
                        // whether the lookup throws or returns null.
                        extraction = stopExtracts[route.LineId, route.Way, route.Stops[stopIndex]];
                    }
                    catch (Exception)
                    {
                    }
                    if (extraction == null)
                    {
                        // On ajoute une erreur dans le rapport final
                        report.DeclareUnknown3StopsViewBoundsOfStop(route.LineId, route.Way, route.Stops[stopIndex]);
                        sendInProgressErrorMessage("No extract defined for stop [" + route.Stops[stopIndex] + "] of line [" + route.LineId + "] way [" + route.Way + "]...");
                        continue;
                    }

                    var rootFileName = paths.GetSectionTrackFilePathNoExtension(route.RouteId, extraction.Stop);
                    extract(currentBitmap, transformation, extraction, rootFileName, false);
                }

                // Libération des bitmaps
                currentBitmap.Dispose();
                currentBitmap = null;
            }
            progression(progressionCount++);

            optimizeFiles(paths.SectionTracksOutputFolder, progressionCount, ViewType.ThreeStops);
        }

        #endregion

        #region Commons functions

        /// <summary>
        /// Deletes the files directly in the folder whose names start with the line number, or all
        /// of them when the line number is null; subfolders are not touched.
        /// </summary>
        private void cleanDirectory(string folder, string lineNumber)
        {
            string filePattern = "*";
            if (lineNumber != null)
            {
                filePattern = lineNumber + "*";
            }
            string[] files = Directory.GetFiles(folder, filePattern);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Replaces identical PNG files in a folder with one shared file. Files are grouped by MD5
        /// checksum. In each group of two or more, the first file is moved to a numbered common
        /// name and the rest are deleted, and every original name is mapped to the common name in
        /// one PHP array file per name prefix. Files with unique content stay as they are.
        /// </summary>
        void optimizeFiles(string folder, uint progressionCount, ViewType viewType)
        {
            string[] files = Directory.GetFiles(folder, "*.png");
            Dictionary<string, List<string>> filesMap = new Dictionary<string, List<string>>();

            // Calcul des cheksums des fichiers
            foreach (string file in files)
            {
                var checksum = Bravetec.Commons.Utils.FilesUtils.GetMd5Checksum(file);
                if (!filesMap.ContainsKey(checksum))
                {
                    filesMap.Add(checksum, new List<string>());
                }
                filesMap[checksum].Add(file);

                progression(progressionCount++);
            }

            // Renommage des fichiers à doublons et suppression des autres
            Dictionary<string, List<string>> commonDefinitionMaps = new Dictionary<string, List<string>>();
            // The number is shared across all prefixes, so common files are numbered 1, 2, 3… in
            // the order groups are met, not restarted per prefix.
            int commonNumber = 1;
            foreach (KeyValuePair<string, List<string>> map in filesMap)
            {
                if (map.Value.Count == 1)
                {
                    progression(progressionCount++);
                    continue;
                }

                // The prefix is taken from the group's first file only; every file of the group is
                // listed under it.
                string section = Path.GetFileName(map.Value[0]).Split('-')[0]; // 'JEC-0~1'.split('-') = { 'JEC', '0~1' }
                if (!commonDefinitionMaps.ContainsKey(section))
                {
                    commonDefinitionMaps.Add(section, new List<string>());
                }

                string newFilePath = paths.GetCommonSectionTrackFilePathNoExtension(section, commonNumber.ToString(), viewType) + ".png";
                string newFileName = Path.GetFileNameWithoutExtension(newFilePath);
                sendInProgressInformationMessage("Processing common files [" + newFileName + "]...");
                File.Move(map.Value[0], newFilePath);
                commonDefinitionMaps[section].Add("\"" + Path.GetFileNameWithoutExtension(map.Value[0]) + "\" => \"" + newFileName + "\",");

                progression(progressionCount++);
                for (int i = 1; i < map.Value.Count; i++)
                {
                    File.Delete(map.Value[i]);
                    sendInProgressInformationMessage("Delete common files [" + Path.GetFileNameWithoutExtension(map.Value[i]) + "]...");
                    commonDefinitionMaps[section].Add("\"" + Path.GetFileNameWithoutExtension(map.Value[i]) + "\" => \"" + newFileName + "\",");

                    progression(progressionCount++);
                }
                commonNumber++;
            }

            // Serialisation des tableaux des images communes
            foreach (var pair in commonDefinitionMaps)
            {
                // Same PHP array framing as the common tile definitions in
                // Generate3StopsViewMapBackgrounds.
                pair.Value.Insert(0, "<?php $commonNames =  array(");
                pair.Value[pair.Value.Count - 1] = pair.Value[pair.Value.Count - 1].Replace(',', ' ');
                pair.Value.Add("); ?>");
                File.WriteAllLines(paths.GetCommonSectionTrackDefinitionFile(pair.Key, viewType), pair.Value.ToArray());
            }
        }

        /// <summary>
        /// Draws the piece at the top-left corner stored in its '.pos' file, or at (0,0) when
        /// loadBitmapPosition falls back.
        /// </summary>
        private void pasteImage(Graphics bitmapGraphics, string imageToPastePath)
        {
            Bitmap newBitmapSection = new Bitmap(imageToPastePath);
            newBitmapSection.SetResolution(90, 90);
            bitmapGraphics.DrawImageUnscaled(newBitmapSection, loadBitmapPosition(imageToPastePath));
            newBitmapSection.Dispose();
        }

        /// <summary>
        /// Draws the cut stroke at a stop as two 10-pixel segments from the stop pixel,
        /// perpendicular to the track tangent through the before and after points, one on each
        /// side. For a tangent angle of 30, 30 - 90 = -60 is normalised to 300, and 300 - 180 =
        /// 120, so the segments point at 300 and 120 degrees.
        /// </summary>
        private static void drawSeparationLine(Bravetec.Commons.Map.GeoTransformation transformation, Pen limitPen, Graphics graphics, ref PointF stopPosition, ref PointF pointBefore, ref PointF pointAfter)
        {
            // Calcul de l'azimut
            var angle = transformation.GetDrawTangentOnPoint(pointBefore, stopPosition, pointAfter);

            // Position de la station en pixels
            Point stopPixel = transformation.GeoformatToPixel(stopPosition);

            // Sauvegarde des pixels modifiés
            double orthogonalAngle = angle - 90;
            if (orthogonalAngle < 0)
            {
                orthogonalAngle += 360;
            }
            // Together the two segments span about 20 pixels, so a track is only cut through where
            // it is narrower than that.
            graphics.DrawLine(limitPen, stopPixel, Bravetec.Commons.Map.Draw.PointInDirection(stopPixel, orthogonalAngle, 10));
            orthogonalAngle -= 180;
            if (orthogonalAngle < 0)
            {
                orthogonalAngle += 360;
            }
            graphics.DrawLine(limitPen, stopPixel, Bravetec.Commons.Map.Draw.PointInDirection(stopPixel, orthogonalAngle, 10));
        }

        private static void drawSeparationLine(Bravetec.Commons.Map.GeoTransformation transformation, Pen limitPen, Bitmap bitmap, Graphics graphics, ref PointF stopPosition)
        {
        }

        /// <summary>
        /// Efface un rectangle dans un bitmap.
        /// </summary>
        private void eraseBitmap(Bitmap bitmap, Rectangle rectangle)
        {
            // Pixels past the bitmap's right or bottom edge are skipped.
            for (int x = rectangle.Left; x <= rectangle.Right && x < bitmap.Width; x++)
            {
                for (int y = rectangle.Top; y <= rectangle.Bottom && y < bitmap.Height; y++)
                {
                    bitmap.SetPixel(x, y, Color.Transparent);
                }
            }
        }

        /// <summary>
        /// Copie des zones d'une couleur adjacentes. Procède par parcourt des pixels adjacents jusqu'à exhaustion des pixels de même couleur.
        /// </summary>
        /// <param name="startPosition">Position de départ dans le bitmap</param>
        /// <param name="copyData">
        /// Donnée à copier : 
        /// - copie une zone donnée d'un bitmap "maskBitmap" vers un bitmap "toBitmap" si param "to"; 
        /// - copie une zone d'un bitmap en fonction d'un masque si param "to" et "mask" sont renseigné.
        /// - copie la couleur du masque si couleur "mask" est remplie</param>
        /// <returns>Enveloppe du rectangle</returns>
        private Rectangle copyAdjacentPixels(Point startPosition, CopyData copyData)
        {
            // Controle de la position initiales dans les bitmaps 
            if (startPosition.X < 0 || startPosition.Y < 0 || startPosition.X >= copyData.ToBitmap.Width || startPosition.Y >= copyData.ToBitmap.Height)
            {
                // A seed outside the target gives an empty rectangle (width and height 0), which
                // callers treat as nothing found. The seed is checked against ToBitmap while
                // neighbours are bounded by FromBitmap, so both bitmaps, and any mask, must share
                // one size.
                return new Rectangle();
            }

            // Initialisation du buffer des points à traiter
            Queue<Point> points = new Queue<Point>();
            // Breadth-first fill over 4-connected neighbours. checkPoint decides, for each
            // neighbour, whether to copy it and whether to enqueue it. A copied pixel is not
            // enqueued again, because its new target colour then marks it as done.
            points.Enqueue(startPosition);

            // Initialisation du rectangle "vide"
            Point minPoint = new Point(startPosition.X, startPosition.Y);
            // The envelope starts on the seed, so it is at least 1×1 even when no neighbour
            // qualifies.
            Point maxPoint = new Point(startPosition.X, startPosition.Y);

            // Parcours des points
            while (points.Count > 0)
            {
                // Récupération du point
                Point point = points.Dequeue();

                // Mise à jour de l'enveloppe du rectangle de copie
                if (point.X < minPoint.X)
                {
                    minPoint.X = point.X;
                }
                if (point.X > maxPoint.X)
                {
                    maxPoint.X = point.X;
                }
                if (point.Y < minPoint.Y)
                {
                    minPoint.Y = point.Y;
                }
                if (point.Y > maxPoint.Y)
                {
                    maxPoint.Y = point.Y;
                }

                // Point à gauche
                if (point.X > 0)
                {
                    checkPoint(new Point(point.X - 1, point.Y), points, copyData);
                }
                // Point à droite
                if (point.X < copyData.FromBitmap.Width - 1)
                {
                    checkPoint(new Point(point.X + 1, point.Y), points, copyData);
                }
                // Point en haut
                if (point.Y > 0)
                {
                    checkPoint(new Point(point.X, point.Y - 1), points, copyData);
                }
                // Point en bas
                if (point.Y < copyData.FromBitmap.Height - 1)
                {
                    checkPoint(new Point(point.X, point.Y + 1), points, copyData);
                }
            }

            // For example, filled pixels spanning x 8..14 and y 10..12 give Rectangle(8, 10, 7,
            // 3).
            return new Rectangle(minPoint, new Size(maxPoint.X - minPoint.X + 1, maxPoint.Y - minPoint.Y + 1));
        }

        /// <summary>
        /// Decides one neighbour: skip it if already done or outside the mask, otherwise write it
        /// to the target (the source colour, or the paint colour in paint mode) and usually enqueue
        /// it for further spreading.
        /// </summary>
        private void checkPoint(Point position, Queue<Point> points, CopyData copyData)
        {
            // Recuperation des pixels
            Color fromColor = copyData.FromBitmap.GetPixel(position.X, position.Y);
            // Without a mask bitmap, the source colour doubles as the mask colour, so only its
            // alpha is tested below.
            Color maskColor = copyData.MaskBitmap == null ? fromColor : copyData.MaskBitmap.GetPixel(position.X, position.Y);
            Color toColor = copyData.ToBitmap.GetPixel(position.X, position.Y);

            // Pixel déjà traité (couleurs égales) : on fait rien
            if (!copyData.PasteMaskColor && fromColor == toColor)
            {
                return;
            }
            // Pixel déjà traité (couleur déjà mise) : on fait rien
            if (copyData.PasteMaskColor && toColor == copyData.MaskColor)
            {
                return;
            }

            // Vérification de la couleur du masque : pixel transparent ignoré
            if (copyData.MaskBitmap == null)
            {
                // Only fully transparent pixels (alpha 0) stop the fill; a partially transparent
                // edge pixel is copied and expanded from.
                if (maskColor.A == Color.Transparent.A)
                {
                    return;
                }
            }
            if (copyData.MaskBitmap != null)
            {
                // Masque : couleur stricte
                if (maskColor != copyData.MaskColor && maskColor != copyData.ContourColor)
                {
                    return;
                }
            }

            // Pas de contour : il a la couleur du masque, mais on copie pas la couleur
            if (!copyData.IncludeContour && copyData.ContourColor != Color.Empty && maskColor == copyData.ContourColor)
            {
                return;
            }

            // Ca y est, le point est traité
            copyData.ToBitmap.SetPixel(position.X, position.Y, copyData.PasteMaskColor ? copyData.MaskColor : fromColor);

            // On ajoute les points non traités à la suite
            if (!copyData.IncludeContour || maskColor != copyData.ContourColor)
            {
                points.Enqueue(position);
            }
        }

        /// <summary>
        /// The constructor picks one of three fill modes. The first is a plain copy of
        /// non-transparent pixels, used for labels. The second paints a single colour onto the
        /// target, used for the red track mask. The third copies through a mask bounded by a
        /// contour colour, used for section cutting. The fields are readonly and set only by these
        /// constructors.
        /// </summary>
        private struct CopyData
        {
            public readonly Bitmap FromBitmap;
            public readonly Bitmap ToBitmap;
            public readonly Bitmap MaskBitmap;
            public readonly Color ContourColor;
            public readonly Color MaskColor;

            public readonly bool IncludeContour;
            public readonly bool PasteMaskColor;

            public CopyData(Bitmap fromBitmap, Bitmap toBitmap)
            {
                this.FromBitmap = fromBitmap;
                this.ToBitmap = toBitmap;
                this.MaskBitmap = null;
                this.ContourColor = Color.Empty;
                this.MaskColor = Color.Empty;
                this.IncludeContour = false;
                this.PasteMaskColor = false;
            }

            public CopyData(Bitmap fromBitmap, Bitmap toBitmap, Color maskColor)
            {
                this.FromBitmap = fromBitmap;
                this.ToBitmap = toBitmap;
                this.MaskBitmap = null;
                this.ContourColor = Color.Empty;
                this.MaskColor = maskColor;
                this.IncludeContour = false;
                this.PasteMaskColor = true;
            }

            public CopyData(Bitmap fromBitmap, Bitmap toBitmap, Bitmap maskBitmap, Color contourColor, Color maskColor)
            {
                this.FromBitmap = fromBitmap;
                this.ToBitmap = toBitmap;
                this.MaskBitmap = maskBitmap;
                this.ContourColor = contourColor;
                this.MaskColor = maskColor;
                this.IncludeContour = true;
                this.PasteMaskColor = false;
            }
        }

        /// <summary>
        /// Sauvegarde la position du coin haut-gauche de la bitmap dans un fichier texte
        /// </summary>
        private void saveBitmapPosition(string bitmapPath, Rectangle rectangle)
        {
            // Stores 'left,top', for example '96,40', in '<image path>.pos'; loadBitmapPosition
            // reads it back when pasting.
            File.WriteAllText(bitmapPath + ".pos", rectangle.Left + "," + rectangle.Top);
        }

        /// <summary>
        /// Charge la position du coin haut-gauche de la bitmap
        /// </summary>
        private Point loadBitmapPosition(string bitmapPath)
        {
            // An absent image, content that does not split into exactly two comma parts, or a part
            // that is not an integer all give (0,0).
            if (!File.Exists(bitmapPath))
            {
                return new Point(0, 0);
            }
            var text = (File.ReadAllText(bitmapPath + ".pos")).Split(',');
            if (text.Length != 2)
            {
                return new Point(0, 0);
            }
            try
            {
                return new Point(Int32.Parse(text[0]), Int32.Parse(text[1]));
            }
            catch (Exception)
            {
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Retourne les gares d'une ligne sur la base du chemin des itinéraires donnés
        /// </summary>
        public string[] ExtractLineSections(string lineNumber)
        {
            // The file holds the line's stop ids in travel order, separated by commas only. For
            // example, 'A,B,C' gives three stops and two sections.
            var filePath = Path.Combine(paths.SectionPathsPath, lineNumber + "-sections.txt");

            if (!File.Exists(filePath))
            {
                // For a missing file, the line is declared unknown and null is returned. Callers
                // treat null as 'skip this line' or, in separateLabels, as 'no stop filter'.
                report.DeclareUnknownLine(lineNumber);
                sendInProgressErrorMessage("No sections file [" + filePath + "]!");
                return null;
            }

            return File.ReadAllText(filePath).Split(',');
        }

        /// <summary>
        /// Fonction de lecture d'un fichier des données de calage.
        /// </summary>
        /// <param name="imagePath">Image des données de calage.</param>
        /// <returns>Données</returns>
        private GeoImageBounds extractImageBoundsInfo(string imagePath)
        {
            // Pour tracé : fichier = line-stop-way.link.png
            var filePath = imagePath.Replace("png", "json");
            // Candidates are tried in order: the image path with 'png' changed to 'json', then
            // '<name>-bounds.json', then, for names containing '-', the '<prefix>-bounds.json'
            // shared by a line ('12-track.png' uses '12-bounds.json'), and finally the folder's
            // 'bounds.json'. Null is returned, with an error message, only when all of them fail.
            if (!File.Exists(filePath))
            {
                filePath = imagePath.Replace(".png", "-bounds.json");
                if (!File.Exists(filePath))
                {
                    // Vue 3 stops : les montages sont à la ligne
                    if (Path.GetFileName(imagePath).Contains("-"))
                    {
                        filePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(imagePath).Split('-')[0] + "-bounds.json");
                        if (!File.Exists(filePath))
                        {
                            filePath = Path.Combine(Path.GetDirectoryName(filePath), "bounds.json");
                            if (!File.Exists(filePath))
                            {
                                sendInProgressErrorMessage("No info file [" + filePath + "]!");
                                return null;
                            }
                        }
                    }
                    // Tuile des sections : un mosaic général pour regrouper des tuiles
                    else
                    {
                        filePath = Path.Combine(Path.GetDirectoryName(filePath), "bounds.json");
                        if (!File.Exists(filePath))
                        {
                            sendInProgressErrorMessage("No info file [" + filePath + "]!");
                            return null;
                        }
                    }
                }
            }

            return GeoImageBounds.DeserializeJsonFile(filePath);
        }

        /// <summary>
        /// Fonction de lecture d'un fichier des données de transformation.
        /// </summary>
        /// <param name="imagePath">Image des données de transformation.</param>
        /// <returns>Données</returns>
        private GeoImageTransformation extractImageTransformationInfo(string imagePath)
        {
            // Pour tracé : fichier = line-stop-way.link.png
            var filePath = imagePath.Replace(".png", "-transfo.json");
            // Transformation files are optional. '<name>-transfo.json' is tried first, then
            // '<prefix>-transfo.json' for names containing '-'. When none is found, null is
            // returned without a message, and callers keep a bounds-only transformation.
            if (!File.Exists(filePath))
            {
                // Vue 3 stops : les montages sont à la ligne
                if (Path.GetFileName(imagePath).Contains("-"))
                {
                    filePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(imagePath).Split('-')[0] + "-transfo.json");
                    if (!File.Exists(filePath))
                    {
                        return null;
                    }
                }
                // Tuile des sections : un mosaic général pour regrouper des tuiles
                else
                {
                    return null;
                }
            }

            return GeoImageTransformation.DeserializeJsonFile(filePath);
        }

        /// <summary>
        /// Parses the routes description file line by line; lines that Route.Extract turns into
        /// null are dropped.
        /// </summary>
        private List<Route> loadRoutes()
        {
            // Chargement des itinéraires
            StreamReader fileReader = new StreamReader(paths.RoutesDescriptionFilePath);
            string routeLine;
            List<Route> routes = new List<Route>();
            while ((routeLine = fileReader.ReadLine()) != null)
            {
                Route route = Route.Extract(routeLine);
                if (route != null)
                {
                    routes.Add(route);
                }
            }
            fileReader.Close();
            return routes;
        }

        #endregion

        /// <summary>
        /// Remplace les fichiers de la ligne affichée.
        /// </summary>
        internal void CopyLineViewMaps(string[] lineNumbers)
        {
            // The output folder is deleted with all its contents on every call, so afterwards it
            // holds only the lines passed in.
            if (Directory.Exists(paths.LineMapsOutputFolder))
            {
                Directory.Delete(paths.LineMapsOutputFolder, true);
            }
            if (!Directory.Exists(paths.LineMapsOutputFolder))
            {
                Directory.CreateDirectory(paths.LineMapsOutputFolder);
            }

            foreach (var lineNumber in lineNumbers)
            {
                // Copie des points de limite
                List<string> filesToCopy = new List<string>();
                // Each line needs its view map layer plus its '-bounds.json' and '-transfo.json'.
                // Each missing file is reported and declares the line unknown once more, and the
                // line's other files are still copied.
                filesToCopy.Add(paths.GetMapLayerLineViewFile(lineNumber));
                filesToCopy.Add(Path.Combine(paths.LayerLineViewImagesPath, lineNumber + "-bounds.json"));
                filesToCopy.Add(Path.Combine(paths.LayerLineViewImagesPath, lineNumber + "-transfo.json"));

                foreach (var fileToCopy in filesToCopy)
                {
                    if (!File.Exists(fileToCopy))
                    {
                        sendInProgressErrorMessage("No file [" + Path.GetFileName(fileToCopy) + "] for line [" + lineNumber + "] at path [" + fileToCopy + "]");
                        report.DeclareUnknownLine(lineNumber);
                        continue;
                    }

                    // The copy does not overwrite, so a line number listed twice makes the second
                    // copy of its files throw.
                    File.Copy(fileToCopy, Path.Combine(paths.LineMapsOutputFolder, Path.GetFileName(fileToCopy)));
                }
            }
        }
    }
}
