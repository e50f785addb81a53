/*
 * Builds the file and folder paths the tile processor reads or writes, starting from one base
 * folder. Setting BaseFolderPath derives the input and output folders. Inputs such as stop
 * positions, section paths and layer images sit under InputFolder, and published tiles sit under
 * OutputFolder. The temporary, check and full three-stops folders sit directly under the base
 * folder. Most file names join a line number, route id or stop id with dashes. Many methods choose
 * between the line view and the three-stops view by ViewType and return null for any other value,
 * and two helpers parse a line number back out of a file name.
 */
using System;
using System.IO;

namespace Bravetec.TilesProcessor.Engine
{
    class GenerationPaths
    {
        public const string NormalStopBulletImageName = "bullet-stop.png";
        public const string TerminusStopBulletImageName = "bullet-terminus.png";
        public const string StopsLayerImageName = "stops.png";

        public const string OutputSubfolder = "output";
        public const string InputSubfolder = "input";


        public const string TerminusLayerImageName = "terminus.png";
        public const string MapLayerImageName = "map.png";
        public const string LineTrackLayerImageSuffix = "-track.png";
        public const string LineTrackLayerImageSearchPattern = "*-track.png";
        public const string LineMapLayerImageSuffix = "-map.png";
        public const string LineStopsLayerImageSuffix = "-stops.png";
        public const string LineTerminusLayerImageSuffix = "-terminus.png";
        public const string UnservedTrackImageSuffix = "-u.png";
        /// <summary>
        /// Stop label file name templates. The label path methods replace the single '?' with the
        /// stop id (plus '-u' when unserved), while the pattern getters return the template
        /// unchanged.
        /// </summary>
        const string StopLabelNormalPattern = "?-n.png";
        const string StopLabelTerminusPattern = "?-t.png";
        /// <summary>
        /// baseFolderPath has no getter and is written only by the BaseFolderPath setter. It stays
        /// null until then, so set BaseFolderPath before using any path derived from the base.
        /// </summary>
        string baseFolderPath;
        string outputFolderPath;
        string inputFolderPath;

        public string BaseFolderPath
        {
            // Set this before InputFolder or OutputFolder, because each assignment recomputes both
            // from the base and so drops earlier overrides. Example: a base of 'work' yields
            // 'work\input' and 'work\output' on Windows.
            set
            {
                this.baseFolderPath = value;
                outputFolderPath = Path.Combine(baseFolderPath, OutputSubfolder);
                inputFolderPath = Path.Combine(baseFolderPath, InputSubfolder);
            }
        }

        /// <summary>
        /// Overriding this redirects the input-based paths below. It does not move the tmp, check
        /// or 3stops-full folders, which read baseFolderPath directly.
        /// </summary>
        public string InputFolder
        {
            get { return inputFolderPath; }
            set { inputFolderPath = value; }
        }

        public string OutputFolder
        {
            get { return outputFolderPath; }
            set { outputFolderPath = value; }
        }

        /// <summary>
        /// Folder of per-stop position files; GetStopPositionFile appends '&lt;stop&gt;.json' to
        /// it.
        /// </summary>
        public string StopPositionsPath
        { get { return Path.Combine(InputFolder, "stops"); } }

        public string SectionPathsPath
        { get { return Path.Combine(InputFolder, "sections"); } }

        public string Layer3StopsViewImagesPath
        { get { return Path.Combine(InputFolder, "layers-3s"); } }

        public string LayerLineViewImagesPath
        { get { return Path.Combine(InputFolder, "layers-l"); } }

        public string RoutesDescriptionFilePath
        { get { return Path.Combine(InputFolder, "routes.csv"); } }

        public string StopExtractionsFile
        { get { return Path.Combine(InputFolder, "extractions.csv"); } }

        public string StopNamesFile
        { get { return Path.Combine(InputFolder, "stop-names.csv"); } }

        /// <summary>
        /// Temp folders are built from baseFolderPath, not from InputFolder or OutputFolder. They
        /// nest under 'tmp' by joining with the platform separator, e.g. 'work\tmp\sections-3s'.
        /// </summary>
        public string Section3StopsViewImagesTempFolder
        { get { return Path.Combine(baseFolderPath, "tmp" + Path.DirectorySeparatorChar + "sections-3s"); } }

        public string StopLabels3StopsViewImagesTempFolder
        { get { return Path.Combine(baseFolderPath, "tmp" + Path.DirectorySeparatorChar + "stops-3s"); ; } }

        public string SectionLineViewImagesTempFolder
        { get { return Path.Combine(baseFolderPath, "tmp" + Path.DirectorySeparatorChar + "sections-l"); ; } }


        public string StopLabelsLineViewImagesTempFolder
        { get { return Path.Combine(baseFolderPath, "tmp" + Path.DirectorySeparatorChar + "stops-l"); ; } }

        public string Tracks3StopsViewImagesTempFolder
        { get { return Path.Combine(baseFolderPath, "tmp" + Path.DirectorySeparatorChar + "routes"); ; } }

        /// <summary>
        /// Published tiles are split by zoom: 'zoom-3s' for the three-stops view and 'zoom-l' for
        /// the line view. Each zoom has 'maps' and 'tracks' subfolders.
        /// </summary>
        public string SectionsMapOutputFolder
        { get { return Path.Combine(OutputFolder, "zoom-3s" + Path.DirectorySeparatorChar + "maps"); } }

        public string SectionTracksOutputFolder
        { get { return Path.Combine(OutputFolder, "zoom-3s" + Path.DirectorySeparatorChar + "tracks"); } }

        public string LineMapsOutputFolder
        { get { return Path.Combine(OutputFolder, "zoom-l" + Path.DirectorySeparatorChar + "maps"); } }

        public string LineTracksOutputFolder
        { get { return Path.Combine(OutputFolder, "zoom-l" + Path.DirectorySeparatorChar + "tracks"); } }


        /// <summary>
        /// Returns base\check\zoom-l or base\check\zoom-3s, and null for any other ViewType.
        /// </summary>
        public string GetCheckFolder(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Line:
                    return Path.Combine(baseFolderPath, "check" + Path.DirectorySeparatorChar + "zoom-l");
                case ViewType.ThreeStops:
                    return Path.Combine(baseFolderPath, "check" + Path.DirectorySeparatorChar + "zoom-3s");
            }
            return null;
        }

        /// <summary>
        /// The three-stops getters return the raw template with its '?' still in place. The
        /// line-view versions prefix the line number and a dash, so line '7' gives '7-?-n.png'.
        /// </summary>
        public string GetStopLabelNormalPattern3StopsView()
        {
            return GenerationPaths.StopLabelNormalPattern;
        }

        public string GetStopLabelTerminusPattern3StopsView()
        {
            return GenerationPaths.StopLabelTerminusPattern;
        }

        public string GetStopLabelNormalPatternLineView(string lineNumber)
        {
            return lineNumber + "-" + GenerationPaths.StopLabelNormalPattern;
        }

        public string GetStopLabelTerminusPatternLineView(string lineNumber)
        {
            return lineNumber + "-" + GenerationPaths.StopLabelTerminusPattern;
        }

        /// <summary>
        /// Full three-stops image for a line: line '7' gives base\3stops-full\7.png.
        /// </summary>
        public string GetFull3StopsLineView(string lineNumber)
        {
            return Path.Combine(Full3StopsLineViewFolder, lineNumber + ".png");
        }

        /// <summary>
        /// Named like the line track layer image: route 'R1' in the three-stops view gives
        /// '...\check\zoom-3s\R1-track.png'.
        /// </summary>
        public string GetCheckRouteMap(string routeId, ViewType viewType)
        {
            return Path.Combine(GetCheckFolder(viewType), routeId + LineTrackLayerImageSuffix);
        }

        public string GetTempRouteMap(string routeId)
        {
            return Path.Combine(Tracks3StopsViewImagesTempFolder, routeId + LineTrackLayerImageSuffix);
        }

        public string GetRouteTrackLineView(string routeId)
        {
            return Path.Combine(LineTracksOutputFolder, routeId + ".png");
        }

        /// <summary>
        /// The two views keep route tracks in different places. The line view writes straight to
        /// output zoom-l\tracks as '&lt;route&gt;.png', while the three-stops view uses tmp\routes
        /// as '&lt;route&gt;-track.png'. Any other ViewType gives null.
        /// </summary>
        public string GetRouteTrack(string routeId, ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Line:
                    return GetRouteTrackLineView(routeId);
                case ViewType.ThreeStops:
                    return GetTempRouteMap(routeId);
            }
            return null;
        }

        /// <summary>
        /// Joins the parts with dashes and appends '-u' for an unserved section: line '7', stops
        /// 'A' to 'B', unserved gives '7-A-B-u'.
        /// </summary>
        public string GetSectionName(string lineNumber, string fromStopId, string toStopId, bool unserved)
        {
            return lineNumber + "-" + fromStopId + "-" + toStopId + (unserved ? "-u" : "");
        }

        /// <summary>
        /// Adds '.png' to the section name and places it in the view's temp sections folder; any
        /// other ViewType gives null.
        /// </summary>
        public string GetTempSectionImage(string lineNumber, string fromStopId, string toStopId, bool unserved, ViewType viewType)
        {
            string sectionFile = GetSectionName(lineNumber, fromStopId, toStopId, unserved) + ".png";
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(Section3StopsViewImagesTempFolder, sectionFile);
                case ViewType.Line:
                    return Path.Combine(SectionLineViewImagesTempFolder, sectionFile);
            }
            return null;
        }


        public string GetTempStopNormalLabel(string lineNumber, string stopId, bool unserved, ViewType viewType)
        {
            // Fills the template: stop '42', unserved, gives '42-u-n.png'. The line view also
            // prefixes the line, so line '7' yields '7-42-u-n.png' in tmp\stops-l. The three-stops
            // path does not depend on lineNumber at all.
            string filename = GenerationPaths.StopLabelNormalPattern.Replace("?", stopId + (unserved ? "-u" : ""));
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(StopLabels3StopsViewImagesTempFolder, filename);
                case ViewType.Line:
                    return Path.Combine(StopLabelsLineViewImagesTempFolder, lineNumber + "-" + filename);
            }
            return null;
        }


        public string GetTempStopTerminusLabel(string lineNumber, string stopId, bool unserved, ViewType viewType)
        {
            // Same scheme as the normal label but with the '-t' template, e.g. '7-42-t.png' for
            // the line view.
            string filename = GenerationPaths.StopLabelTerminusPattern.Replace("?", stopId + (unserved ? "-u" : ""));
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(StopLabels3StopsViewImagesTempFolder, filename);
                case ViewType.Line:
                    return Path.Combine(StopLabelsLineViewImagesTempFolder, lineNumber + "-" + filename);
            }
            return null;
        }

        /// <summary>
        /// Section path JSON in input\sections, named like GetSectionName but without the unserved
        /// suffix: '7-A-B.json'.
        /// </summary>
        public string GetSectionFile(string lineNumber, string fromStop, string toStop)
        {
            return Path.Combine(SectionPathsPath, lineNumber + "-" + fromStop + "-" + toStop + ".json");
        }

        public string GetStopPositionFile(string stop)
        {
            return Path.Combine(StopPositionsPath, stop + ".json");
        }

        public string GetMapLayer3StopsViewFile()
        {
            return Path.Combine(Layer3StopsViewImagesPath, MapLayerImageName);
        }

        /// <summary>
        /// The three-stops map layer is one file shared by all lines. The line view has one file
        /// per line, e.g. '7-map.png' in layers-l.
        /// </summary>
        public string GetMapLayerLineViewFile(string lineNumber)
        {
            return Path.Combine(LayerLineViewImagesPath, lineNumber + LineMapLayerImageSuffix);
        }

        // SECTIONS URL
        public string GetSectionMapFilePathNoExtension(string lineNumber, string way, string stopId)
        {
            // Callers add the extension; line '7', way 'A', stop '42' gives 'maps\7-A-42'.
            return Path.Combine(SectionsMapOutputFolder, lineNumber + "-" + way + "-" + stopId);
        }

        public string GetCommonSectionMapFilePathNoExtension(string lineNumber, int x, int y)
        {
            // Common section tile named by grid coordinates: line '7', x 3, y 5 gives '7-C3_5'.
            return Path.Combine(SectionsMapOutputFolder, lineNumber + "-C" + x + "_" + y);
        }

        /// <summary>
        /// Per-line '-commons.php' file stored beside the common section map tiles.
        /// </summary>
        public string GetCommonSectionDefinitionFile(string lineNumber)
        {
            return Path.Combine(SectionsMapOutputFolder, lineNumber + "-commons.php");
        }

        // ROUTES URL
        // Sections
        public string GetSectionTrackFilePathNoExtension(string routeId, string stopId)
        {
            return Path.Combine(SectionTracksOutputFolder, routeId + "-" + stopId);
        }

        /// <summary>
        /// The 'C' prefix marks common sections, as in the map names, and fileId is inserted as
        /// given. ThreeStops uses zoom-3s\tracks, Line uses zoom-l\tracks, and any other ViewType
        /// gives null.
        /// </summary>
        public string GetCommonSectionTrackFilePathNoExtension(string lineNumber, string fileId, ViewType viewType)
        {
            string fileName = lineNumber + "-C" + fileId;
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(SectionTracksOutputFolder, fileName);
                case ViewType.Line:
                    return Path.Combine(LineTracksOutputFolder, fileName);
            }

            return null;
        }

        public string GetCommonSectionTrackDefinitionFile(string lineNumber, ViewType viewType)
        {
            string fileName = lineNumber + "-commons.php";
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(SectionTracksOutputFolder, fileName);
                case ViewType.Line:
                    return Path.Combine(LineTracksOutputFolder, fileName);
            }
            return null;
        }

        /// <summary>
        /// Line track layer input image '&lt;line&gt;-track.png', read from layers-3s or layers-l
        /// depending on the view; any other ViewType gives null.
        /// </summary>
        public string GetLineTrackImage(string lineNumber, ViewType viewType)
        {
            string fileName = lineNumber + LineTrackLayerImageSuffix;
            switch (viewType)
            {
                case ViewType.ThreeStops:
                    return Path.Combine(Layer3StopsViewImagesPath, fileName);
                case ViewType.Line:
                    return Path.Combine(LayerLineViewImagesPath, fileName);
            }
            return null; ;
        }

        /// <summary>
        /// Yields the same path as GetMapLayerLineViewFile.
        /// </summary>
        public string GetLineMapLineViewImage(string lineNumber)
        {
            return Path.Combine(LayerLineViewImagesPath, lineNumber + LineMapLayerImageSuffix);
        }

        public string GetLineStopsLineViewImage(string lineNumber)
        {
            return Path.Combine(LayerLineViewImagesPath, lineNumber + LineStopsLayerImageSuffix);
        }

        public string GetLineTerminusLineViewImage(string lineNumber)
        {
            return Path.Combine(LayerLineViewImagesPath, lineNumber + LineTerminusLayerImageSuffix);
        }

        /// <summary>
        /// Bounds JSON kept in the three-stops layer input folder.
        /// </summary>
        public string GetBoundsDefinitionFile()
        {
            return Path.Combine(Layer3StopsViewImagesPath, "bounds.json");
        }


        /// <summary>
        /// Built from baseFolderPath, so InputFolder and OutputFolder overrides do not move it.
        /// </summary>
        public string Full3StopsLineViewFolder
        { get { return Path.Combine(baseFolderPath, "3stops-full"); } }

        public string Full3StopsLineViewBoundsPath
        {
            get { return Path.Combine(Full3StopsLineViewFolder, "bounds.json"); }
        }


        /// <summary>
        /// Takes the text before the first dash of the file name without its extension:
        /// 'layers\12-track.png' gives '12'. A line number that itself contains a dash comes back
        /// cut short, and a name with no dash comes back whole.
        /// </summary>
        public string GetLineNumberFromLineTrackImage(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath).Split(new char[] { '-' })[0];
        }

        /// <summary>
        /// Like GetLineNumberFromLineTrackImage but keeps the extension, which is dropped only when
        /// a dash comes before it. So '12-map.png' gives '12', while '12.png' gives '12.png'.
        /// </summary>
        public string GetLineNumberFromFilePath(string filePath)
        {
            return Path.GetFileName(filePath).Split(new char[] { '-' })[0];
        }

        internal string GetUnservedLineImagePath(string lineImagePath)
        {
            // Inserts '-u' before the extension, in the same folder: 'layers\12-track.png' becomes
            // 'layers\12-track-u.png', which matches UnservedTrackImageSuffix.
            return Path.Combine(Path.GetDirectoryName(lineImagePath), Path.GetFileNameWithoutExtension(lineImagePath) + "-u" + Path.GetExtension(lineImagePath));
        }
    }
}
