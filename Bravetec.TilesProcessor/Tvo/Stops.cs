/*
 * Loads a JSON collection of stop features and looks up one stop by a short identifier.
 * DeserializeJsonFile reads the file text and passes it to DeserializeJsonString, which uses the
 * same Json.NET settings as the other loaders. GetStop then scans the features list.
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
    internal class Stops : FeatureCollection
    {
        [JsonProperty]
        internal List<StopFeatures> features;

        /// <summary>
        /// Builds the full identifier by prepending a fixed prefix: id "1234" matches ID
        /// "stop_point:0:SP:18:1234". The comparison is exact and case-sensitive, the first match
        /// wins, and null means no match.
        /// </summary>
        public StopFeatures GetStop(string id)
        {
            // A null features list or a stop with null properties throws here.
            foreach (var stop in features)
            {
                if (stop.properties.ID == "stop_point:0:SP:18:" + id)
                    return stop;
            }

            return null;
        }

        public static Stops DeserializeJsonString(string json)
        {
            var traceWriter = new MemoryTraceWriter();
            var stops = JsonConvert.DeserializeObject<Stops>(json,
                new JsonSerializerSettings
                {
                    TraceWriter = traceWriter,
                    Converters = { new JavaScriptDateTimeConverter() },
                });
            return stops;
        }

        public static Stops DeserializeJsonFile(string filePath)
        {
            return DeserializeJsonString(fsFile.ReadAllText(filePath));
        }
    }
}
