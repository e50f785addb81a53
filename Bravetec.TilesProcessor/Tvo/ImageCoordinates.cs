/*
 * Loads a JSON feature collection of image corner points and finds the top-left and bottom-right
 * corners by their position code. DeserializeJsonFile reads the whole file and hands the text to
 * DeserializeJsonString, which runs Json.NET with a trace writer and a JavaScript date converter.
 * GetTopLeft and GetBottomRight then scan the features list in order.
 */
using Bravetec.TilesProcessor.GeoJson;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    using fsPath = System.IO.Path;
    using fsFile = System.IO.File;
    using fsDirectory = System.IO.Directory;
    using fsFileInfo = System.IO.FileInfo;
    using fsDirectoryInfo = System.IO.DirectoryInfo;
    using fsFileStream = System.IO.FileStream;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;

    [JsonObject(MemberSerialization.OptIn)]
    internal class ImageCoordinates : FeatureCollection
    {
        [JsonProperty]
        internal List<ImageCoordinateFeatures> features;

        public ImageCoordinateFeatures GetTopLeft()
        {
            // Returns the first feature whose position is exactly "HG", or null if none is; a null
            // features list or a feature with null properties throws.
            foreach (var feature in features)
            {
                if (feature.properties.position == "HG")
                    return feature;
            }
            return null;
        }

        public ImageCoordinateFeatures GetBottomRight()
        {
            // Same scan as GetTopLeft but for the exact code "BD"; the first match wins.
            foreach (var feature in features)
            {
                if (feature.properties.position == "BD")
                    return feature;
            }
            return null;
        }

        public static ImageCoordinates DeserializeJsonString(string json)
        {
            var traceWriter = new MemoryTraceWriter();
            var topLeft = JsonConvert.DeserializeObject<ImageCoordinates>(json,
                new JsonSerializerSettings
                {
                    TraceWriter = traceWriter,
                    Converters = { new JavaScriptDateTimeConverter() },
                });
            return topLeft;
        }

        public static ImageCoordinates DeserializeJsonFile(string filePath)
        {
            // The whole file is read into memory, and exceptions from File.ReadAllText, such as a
            // missing file, reach the caller.
            return DeserializeJsonString(fsFile.ReadAllText(filePath));
        }
    }
}
