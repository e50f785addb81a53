/*
 * Deserializes a GeoJSON stop feature collection and reads the position of its first feature.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class Stop:FeatureCollection
    {
        [JsonPropertyAttribute]
        internal List<StopFeatures> features;

        /// <summary>
        /// Takes the first two coordinates of features[0] as X and Y, following GeoJSON's x-first
        /// position order; any further coordinates are ignored.
        /// </summary>
        public PointF GetPosition()
        {
            return new PointF(features[0].geometry.coordinates[0], features[0].geometry.coordinates[1]);
        }

        public static Stop DeserializeJsonString(String json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            var logger = new Newtonsoft.Json.Serialization.MemoryTraceWriter();
            settings.TraceWriter = logger;
            settings.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            Stop feature = JsonConvert.DeserializeObject<Stop>(json, settings);
            return feature;
        }

        /// <summary>
        /// Reads the whole file into memory, then parses it exactly as DeserializeJsonString does.
        /// </summary>
        public static Stop DeserializeJsonFile(String filePath)
        {
            return DeserializeJsonString(File.ReadAllText(filePath));
        }

    }
}
