/*
 * Deserializes a GeoJSON line feature collection and exposes the first feature's line geometry as
 * a list of PointF. Opt-in serialization means only members marked with JsonProperty are bound.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class Line:FeatureCollection
    {
        [JsonPropertyAttribute]
        internal List<LineFeatures> features;

        private List<PointF> points;

        /// <summary>
        /// Built on the first call and cached, so later calls return the same list even if features
        /// has changed. Only features[0] is read: three coordinates give three points.
        /// </summary>
        public List<PointF> GetPoints()
        {
            if (points == null)
            {
                points = new List<PointF>();

                for (int i = 0; i < features[0].geometry.coordinates.Count; i++)
                {
                    points.Add(new PointF(features[0].geometry.GetPosition(i).X, features[0].geometry.GetPosition(i).Y));
                }
            }
            return points;
        }

        public static Line DeserializeJsonString(String json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            var logger = new Newtonsoft.Json.Serialization.MemoryTraceWriter();
            settings.TraceWriter = logger;
            settings.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            Line feature = JsonConvert.DeserializeObject<Line>(json, settings);
            return feature;
        }

        public static Line DeserializeJsonFile(String filePath)
        {
            return DeserializeJsonString(File.ReadAllText(filePath));
        }
    }
}
