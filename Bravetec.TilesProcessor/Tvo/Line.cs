/*
 * Loads a line document whose features member is one feature object rather than a list, giving a
 * single line's properties and line-string geometry. DeserializeJsonFile reads the file text and
 * passes it to DeserializeJsonString, which uses the same Json.NET settings as the other loaders.
 */
using Bravetec.TilesProcessor.GeoJson;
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
    internal class Line : FeatureCollection
    {
        /// <summary>
        /// Declared as a single object, so a JSON array here fails to deserialize into this field.
        /// </summary>
        [JsonProperty]
        internal LineFeatures features;
        public static Line DeserializeJsonString(string json)
        {
            var traceWriter = new MemoryTraceWriter();
            var line = JsonConvert.DeserializeObject<Line>(json,
                new JsonSerializerSettings
                {
                    TraceWriter = traceWriter,
                    Converters = { new JavaScriptDateTimeConverter() },
                });
            return line;
        }

        public static Line DeserializeJsonFile(string filePath)
        {
            return DeserializeJsonString(fsFile.ReadAllText(filePath));
        }
    }
}
